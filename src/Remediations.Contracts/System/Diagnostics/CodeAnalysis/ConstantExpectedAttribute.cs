/*
 * Declares the code-analysis marker for parameters that expect constant arguments. Because it is
 * internal, it is visible only within this assembly.
 */
namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable CA1019 // Define accessors for attribute arguments
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class ConstantExpectedAttribute : Attribute
{
    /// <summary>
    /// Typed as object so bounds of any type fit; left null when no bound is given.
    /// </summary>
    public object? Min { get; set; }
    public object? Max { get; set; }
}
#pragma warning restore CA1019
