/*
 * Declares the attribute the compiler places on types and members that use the required keyword.
 * The required properties on the contract records in this assembly rely on it.
 */
namespace System.Runtime.CompilerServices;

#pragma warning disable SA1649 // File name should match first type name; there are multiple counterpart types here.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class RequiredMemberAttribute : Attribute
{
}
#pragma warning restore SA1649
