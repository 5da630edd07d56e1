/*
 * Declares the marker that ranks overloads, so that among applicable candidates the compiler
 * prefers the one with the higher priority.
 */
namespace System.Runtime.CompilerServices;

#pragma warning disable CA1019 // Define accessors for attribute arguments
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class OverloadResolutionPriorityAttribute : Attribute
{
    /// <summary>
    /// Keeps the priority given where the attribute is applied; an overload without the attribute
    /// counts as priority zero.
    /// </summary>
    public OverloadResolutionPriorityAttribute(int priority) => Priority = priority;
    public int Priority { get; }
}
#pragma warning restore CA1019
