/*
 * Declares the marker that tells the compiler a constructor sets every required member. Callers
 * using that constructor then need not set those members in an object initializer.
 */
namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable SA1649 // File name should match first type name; there are multiple counterpart types here.
[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class SetsRequiredMembersAttribute : Attribute
{
}
#pragma warning restore SA1649
