/*
 * Options class whose Section constant is "AgentHub"; it nests a ClientLogs object that holds one
 * directory string.
 */
namespace Selratia.SignalR.Common.Options;

public class AgentHubOptions
{
    public const string Section = "AgentHub";

    public ClientLogs ClientLogs { get; set; }
}

public class ClientLogs
{
    public string Directory { get; set; }
}
