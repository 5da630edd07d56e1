/*
 * Result carries a success flag and an Error, and Result<T> adds a typed InnerObject.
 */
namespace Selratia.SignalR.Common.Models;

/// <summary>
/// Because Result&lt;T&gt; derives from Result, it can be passed wherever a plain Result is
/// expected.
/// </summary>
public record Result<T> : Result
{
    public T InnerObject { get; set; }
}

public record Result
{
    public bool Success { get; set; }

    public Error Error { get; set; }
}
