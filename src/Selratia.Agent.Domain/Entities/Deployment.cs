/*
 * Describes one deployment of one package: its start, optional deadline and stop times, whether it
 * is mandatory or available, flags for maintenance windows and inventory, and completion.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Domain.Entities
{
    public class Deployment
    {
        public int Id { get; set; }

        public DateTime StartAt { get; set; }

        public DateTime? DeadlineAt { get; set; }

        
        public DateTime? StopAt { get; set; }

        public DeploymentAvailability Availability { get; set; }

        /// <summary>
        /// Action, DeadlineAt, StopAt and LastStatus are nullable and may hold no value.
        /// </summary>
        public DeploymentAction? Action { get; set; }

        /// <summary>
        /// PackageId and Package must refer to the same package.
        /// </summary>
        public int PackageId { get; set; }

        public Package Package { get; set; }

        public bool IgnoreMaintenanceWindows { get; set; }

        public bool InventoryRequired { get; set; }

        public bool Completed { get; set; }
        

        public PackageDeploymentStatus? LastStatus { get; set; }
        

    }
}
