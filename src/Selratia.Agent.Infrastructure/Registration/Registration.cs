/*
 * Mutable holder for the agent's registration id, secret, registration status and configuration
 * status. RegistrationInitializer fills it at startup from the registration query.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Infrastructure.Registration;

public class Registration : IRegistration
{
    public int Id { get; set; }

    public string Secret { get; set; }

    public RegistrationStatus RegistrationStatus { get; set; }

    public ConfigurationStatus ConfigurationStatus { get; set; }
}
