namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// Provides the format functionality to create the logging messages.
/// </summary>
public interface ILogSerializer
{
    /// <summary>
    /// Turns any object into the text written to the log.
    /// </summary>
    string Serialize(object obj);
}
