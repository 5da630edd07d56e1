using Selratia.Agent.Application.Common.Interfaces;

namespace Selratia.Agent.Service.Helpers;

public static class RegistrationExtensions
{
    /// <summary>
    /// Waits until the agent is registered and configured: the server knows no other agent.
    /// </summary>
    public static async Task WaitConfigured(this IRegistration registration, CancellationToken cancellationToken)
    {
        while (registration.ConfigurationStatus != Domain.Enums.ConfigurationStatus.Success)
        {
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
        }
    }
}
