using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// The agent's registration as the running process knows it; the stored copy is AppSetting.
/// </summary>
public interface IRegistration
{
    int Id { get; set; }
    string Secret { get; set; }
    RegistrationStatus RegistrationStatus { get; set; }
    ConfigurationStatus ConfigurationStatus { get; set; }
}
