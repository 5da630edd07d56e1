/*
 * Stores the agent's id and secret, its registration and configuration status, a description and
 * the time of the last evaluation cycle.
 */
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class AppSetting
    {

        public byte Id { get; set; } 

        public int AgentId { get; set; } 

        public string AgentSecret { get; set; }

        public RegistrationStatus RegistrationStatus { get; set; }

        public ConfigurationStatus ConfigurationStatus { get; set; }

        public string ConfigurationDesc { get; set; }

        /// <summary>
        /// Stays DateTime.MinValue until a cycle time is stored.
        /// </summary>
        public DateTime LastEvaluationCycle { get; set;} = DateTime.MinValue;

    }
}
