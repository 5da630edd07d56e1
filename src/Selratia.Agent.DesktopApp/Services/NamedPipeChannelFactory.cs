using GrpcDotNetNamedPipes;

namespace Selratia.Agent.DesktopApp.Services;

/// <summary> 
/// Wrapper for NamedPipeChannel
/// </summary>
public static class NamedPipeChannelFactory
{
    /// <summary>
    /// Create named pipe channel connected to Agent service on the local machine
    /// </summary>
    /// <returns>Named pipe channel connected to Agent service</returns>
    public static NamedPipeChannel Create()
    {
        // Both arguments are fixed, so every channel targets the same local pipe; the agent
        // service must listen on this name.
        return new(".", "/tmp/SelratiaArmAgent");
    }
}
