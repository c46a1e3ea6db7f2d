namespace System.Runtime.CompilerServices
{
	// The fields that the constructors in EmbeddedAttributes.cs store.
	internal sealed partial class NullableContextAttribute
	{
		public readonly byte Flag;
	}

	internal sealed partial class NullableAttribute
	{
		public readonly byte[] NullableFlags;
	}

	internal sealed partial class RefSafetyRulesAttribute
	{
		public readonly int Version;
	}
}
