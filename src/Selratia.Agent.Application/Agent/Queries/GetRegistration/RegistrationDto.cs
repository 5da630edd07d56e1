/*
 * Carries the agent id, secret and registration and configuration status read from AppSetting; the
 * nested profile maps them by matching member names.
 */
using AutoMapper;
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Agent.Queries.GetRegistration;

public class RegistrationDto
{
    public int AgentId { get; init; }
    public string AgentSecret { get; init; }
    public RegistrationStatus RegistrationStatus { get; init; }
    public ConfigurationStatus ConfigurationStatus { get; init; }

    /// <summary>
    /// Renaming a property here or on AppSetting breaks the name-based projection used by the
    /// query.
    /// </summary>
    private class Mapping : Profile
    {
        public Mapping()
        {
            CreateMap<AppSetting, RegistrationDto>();
        }
    }
}
