using System.Reflection;

namespace Utils
{
	/// <summary>
	///     One flattened property of an object, as produced by Properties.GetValues; a difference
	///     found by Properties.GetDifferences carries the value before (Value2) and after (Value1).
	/// </summary>
	public class PropertyDifferences
	{
		public PropertyInfo Info { get; set; }
		public string ParentClass { get; set; } = "";
		public object Value1 { get; set; }
		public object Value2 { get; set; }
	}
}
