using System;
using System.IO;

using System.Collections.Generic;

using System.Text;
using Newtonsoft.Json;

namespace Utils.Csv
{
	public class Csv<T> : Csv
	{
		#region Construction

		/// <summary>
		///  Create a new CSV using the passed string Data as source, trimming any trailing \r\n
		/// </summary>
		public Csv( string csvData ) : base( csvData ) { }

		/// <summary>
		///  Create a new CSV using the passed string Stream as source
		/// </summary>
		public Csv( Stream csvData ) : base( csvData ) { }
		#endregion

		private const char TOKEN = '\uFFFF';
	
		#region Static Access
		public static List<T> Deserialise( string csvData ) => new Csv<T>( csvData ).Deserialise();
		public static List<T> Deserialise( string csvData, Dictionary<string, string> map ) => new Csv<T>( csvData ).Deserialise( map );

		public static List<T> Deserialise( Stream csvData ) => new Csv<T>( csvData ).Deserialise();
		public static List<T> Deserialise( Stream csvData, Dictionary<string, string> map ) => new Csv<T>( csvData ).Deserialise( map );

		public static List<T> DeserialiseFromFile( string fileName ) => GetCsvFromFile( fileName ).Deserialise();
		public static List<T> DeserialiseFromFile( string fileName, Dictionary<string, string> map ) => GetCsvFromFile( fileName ).Deserialise( map );

		#endregion

		#region Static Helpers
		private static Csv<T> GetCsvFromFile( string fileName )
		{
			using( var fs = new FileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.None ) ) { return new Csv<T>( fs ); }
		}
		#endregion
		
		/// <summary>
		/// Deserialise the Csv into a List of T assuming the first row contains the headers 
		/// </summary>
		public List<T> Deserialise()
		{
			int rows = RowCount;

			if( rows > 0 )
			{ 
				var header = this[ 0 ];

				//get count of cells/columns
				int columns = header.CellCount;

				var names = new string[ columns ];

				// retrieve the names of each column
				for( int ndx = 0; ndx < columns; ndx++ ) names[ ndx ] = header[ ndx ].AsString;

				//now we pack them into a custom Json string 
				var text = new StringBuilder( "[" );
				bool firstRow = true;

				//First row contains the headers, ergo start from the 2nd row
				for( int rowNdx = 1; rowNdx < rows; rowNdx++ )
				{
					// Rows become a JSON array of objects keyed by header name, e.g. [{"id":"1"}].
					if( !firstRow ) text.Append( ',' );
					else firstRow = false;

					var row = this[ rowNdx ];
					text.Append( "{" );

					bool firstCell = true;

					// Cells of a data row beyond the header's column count are ignored.
					for( int cellNdx = 0; cellNdx < row.CellCount && cellNdx < columns; cellNdx++ )
					{
						if( !firstCell ) text.Append( ',' );
						else firstCell = false;

						//ensure we handle double quotes properly ( if there is a need to )
						string content = JsonConvert.ToString( row[ cellNdx ].AsString );
						// Duplicate header names give duplicate JSON keys; Json.NET keeps the last
						// value.
						text.Append( JsonConvert.ToString( names[ cellNdx ] ) + ":" + content );
					}

					text.Append( "}" );
				}

				text.Append( "]" );

				// A null result from the deserialiser is turned into an empty list.
				return JsonConvert.DeserializeObject<List<T>>( text.ToString() ) ?? new List<T>();
			}
			else return new List<T>();
		}

		/// <summary>
		/// Deserialise a Csv into a List of T using the column names to map according to the dictionary provided
		/// </summary>
		public List<T> Deserialise( Dictionary<string, string> map )
		{
			if( RowCount > 0 )
			{
				var header = this[ 0 ];
				
				int columns = header.CellCount;
				for( int i = 0; i < columns; i++ )
				{
					// Headers are matched to map keys after trimming, with the dictionary's own
					// key comparer.
					var name = header[ i ].AsString.Trim();
					// The renamed header is written back into row 0, so this changes the Csv
					// itself.
					if( map.TryGetValue( name, out var as_name ) ) header[ i ] = (Cell)as_name;
				}

				return Deserialise();
			}
			else return new List<T>();
		}
	}
}
