using Newtonsoft.Json;

namespace Utils.Csv
{
	public partial class Csv
	{
		#region CSV Internals

		/// <summary>
		/// ushort tokens for separators in a stream of bytes and the string cells
		/// </summary>
		internal enum TOKENS : ushort
		{
			/// <summary>
			/// Both values are Unicode noncharacters, which are unlikely to appear in text and so
			/// serve as separators.
			/// </summary>
			COMMA_IN_QUOTE = 0xFFFF,

			COMMA = 0xFFFE
		}

		/// <summary>
		///  underlying representation of the Csv Rows data
		/// </summary>
		private readonly Rows _Rows = new Rows();
		

		/// <summary>
		///  Returns the Row count in the Csv ( including eventual hidden/unused rows )
		/// </summary>
		public int Rows => _Rows.Count;

		/// <summary>
		///  Returns the Row count in the Csv ( including eventual hidden/unused rows )
		/// </summary>
		public int RowCount => _Rows.Count;

		#endregion
	}
}
