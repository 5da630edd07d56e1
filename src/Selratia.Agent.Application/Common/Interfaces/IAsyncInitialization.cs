using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// Represents the async initialization of an object.
/// </summary>
public interface IAsyncInitialization
{
    /// <summary>
    /// Gets the returned <c>Task</c> resulting from the execution of the
    /// asynchronous constructor execution.
    /// </summary>
    Task Initialization { get; }
}
