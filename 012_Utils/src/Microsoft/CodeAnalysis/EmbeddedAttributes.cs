/*
 * Declares internal attribute types under the compiler's own namespaces, so this assembly carries
 * nullable and ref-safety metadata without referencing a shared assembly; each constructor only
 * stores its argument.
 */
namespace Microsoft.CodeAnalysis
{
	// This embeds the attribute in the consuming assembly so the consume don't need to reference this shared project
	// dotnet 6.0 implements required attributes
	internal sealed class EmbeddedAttribute : System.Attribute
	{
	}
}

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableContextAttribute : Attribute
	{
		/// <summary>
		/// Stores the one flag byte that applies as the default nullability inside the annotated
		/// type or method.
		/// </summary>
		public NullableContextAttribute(byte b) { this.Flag = b; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableAttribute : Attribute
	{
		/// <summary>
		/// Wraps the single byte in a one-element array, so both constructors leave the flags in
		/// the same form; 1 becomes { 1 }.
		/// </summary>
		public NullableAttribute(byte b) { NullableFlags = new byte[] { b }; }
		/// <summary>
		/// Keeps the caller's array itself, not a copy, so later changes to that array show
		/// through.
		/// </summary>
		public NullableAttribute(byte[] b) { NullableFlags = b; }
	}

	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		/// <summary>
		/// Stores the version number passed in for the module.
		/// </summary>
		public RefSafetyRulesAttribute(int i) { this.Version = i; }
	}
}
