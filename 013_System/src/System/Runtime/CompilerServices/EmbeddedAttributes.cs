/*
 * Declares two attribute types: one applied to modules that carries an integer version, and a
 * marker attribute with no data.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices
{
	[AttributeUsage (AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int a)
		{
			// Stores the constructor argument as given, without checking its range.
			Version = a;
		}
	}
}

namespace Microsoft.CodeAnalysis
{
	sealed class EmbeddedAttribute : System.Attribute
	{
		public EmbeddedAttribute()
		{
		}
	}
}

#pragma warning restore
