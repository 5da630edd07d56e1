using Ardalis.Result;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.AgentService;

/// <summary>
/// The management server's agent calls: registration, configuration status and the settings the
/// configuration steps need.
/// </summary>
public interface IAgentService
{
    Task<RegisterReply> Register(RegisterParams registerParams, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asks again for a pending registration; true once the server has accepted it.
    /// </summary>
    Task<bool> Reregister(RegisterParams registerParams, CancellationToken cancellationToken = default);

    Task SendAgentDeploymentResult(AgentDeploymentResult agentDeploymentResult, CancellationToken cancellationToken = default);

    Task UpdateConfigurationStatus(ConfigurationStatus configurationStatus, string configurationDesc, CancellationToken cancellationToken = default);

    /// <summary>
    /// Base address of the distribution point; null when the server names none.
    /// </summary>
    Task<string> GetDpBaseUrl(CancellationToken cancellationToken = default);

    Task<Result<SourceList>> GetSourceList(CancellationToken cancellationToken = default);

    Task<GpgKey> GetGpgKey(CancellationToken cancellationToken = default);

    Task<RemoteControlConfig> GetRemoteControlConfig(CancellationToken cancellationToken = default);
}
