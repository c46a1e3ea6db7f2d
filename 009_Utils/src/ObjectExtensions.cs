/*
 * Null tests as extensions, unaffected by any overloaded == operator.
 */
namespace Utils
{
	public static class ObjectExtensions
	{
		public static bool IsNull(this object value) => value is null;
		public static bool IsNotNull(this object value) => !(value is null);
	}
}
