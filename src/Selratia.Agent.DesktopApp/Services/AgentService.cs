/*
 * Talks to the agent service over a named-pipe gRPC channel and reduces its registration and
 * configuration statuses to a single AgentState.
 */
using Selratia.Agent.Service;
using GrpcDotNetNamedPipes;

namespace Selratia.Agent.DesktopApp.Services;

public class AgentService : IAgentService
{
    private readonly Service.AgentService.AgentServiceClient _client;

    /// <summary>
    /// The channel and client are built once here and reused by every GetState call.
    /// </summary>
    public AgentService()
    {
        var channel = NamedPipeChannelFactory.Create();
        this._client = new Service.AgentService.AgentServiceClient(channel);
    }

    public async Task<AgentState> GetState(CancellationToken cancellationToken = default)
    {
        // Sends an empty request and passes the caller's cancellation token through.
        var agentState = await this._client.GetAgentStateAsync(new(), cancellationToken: cancellationToken);

        // Registration is checked before configuration, so Pending registration with Failed
        // configuration gives Registration, not Error.
        if (agentState.RegistrationStatus == RegistrationStatus.Rejected)
        {
            return AgentState.Rejected;
        }
        
        if (agentState.RegistrationStatus == RegistrationStatus.Unspecified || 
            agentState.RegistrationStatus == RegistrationStatus.Pending)
        {
            return AgentState.Registration;
        }
        
        // Reached only once registration is past Rejected, Pending and Unspecified.
        if (agentState.ConfigurationStatus == ConfigurationStatus.Unspecified ||
            agentState.ConfigurationStatus == ConfigurationStatus.Inprogress)
        {
            return AgentState.Configuration;
        }
        
        if (agentState.ConfigurationStatus == ConfigurationStatus.Failed)
        {
            return AgentState.Error;
        }

        // Any other configuration status, including values not listed above, counts as Ready.
        return AgentState.Ready;
    }
}
