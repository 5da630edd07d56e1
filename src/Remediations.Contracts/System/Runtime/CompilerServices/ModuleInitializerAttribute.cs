/*
 * Marks a method that the runtime calls when this module is initialized.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Method, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class ModuleInitializerAttribute : Attribute
{
}
