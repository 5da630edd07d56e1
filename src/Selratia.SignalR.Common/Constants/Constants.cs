/*
 * Shared string values: a filesystem path for distribution point scripts, and the hub names and
 * the id and secret key names for agents and distribution points.
 */
namespace Selratia.SignalR.Common.Constants;

public static class Scripts
{
    /// <summary>
    /// Unlike the constants below, this is a mutable static field, so it can be reassigned at run
    /// time.
    /// </summary>
    public static string DistributionPointScriptsPath = "/opt/selratia/repositories/dp";
}

public static class Names
{
    public const string AgentHubName = "agent";
    public const string AgentIdName = "AgentId";
    public const string AgentSecretName = "AgentSecret";
    public const string DistributionPointHubName = "distributionpoint";
    public const string DistributionPointIdName = "DpId";
    public const string DistributionPointSecretName = "DpSecret";
}
