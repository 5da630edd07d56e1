using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Domain.Contracts.ClientCommunication;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// The messages for the desktop apps: detection status changes, and the current deployment and
    /// the next maintenance period, whose latest value a new listener gets at once.
    /// </summary>
    public class ClientService : IClientService
    {
        private readonly Subject<ClientMessage> _packageDetectionStatusChanges = new();

        public ClientService(DeploymentsScheduler deploymentsScheduler, MaintenanceWindowsScheduler maintenanceWindowsScheduler)
        {
            Guard.Against.Null(deploymentsScheduler, nameof(deploymentsScheduler));
            Guard.Against.Null(maintenanceWindowsScheduler, nameof(maintenanceWindowsScheduler));

            Messages = Observable.Merge(
                deploymentsScheduler.CurrentDeployment
                    .Select(m => ToClientMessage(MessageType.CurrentDeploymentChange, m)),
                maintenanceWindowsScheduler.MaintenancePeriod
                    .Select(p => ToClientMessage(MessageType.NextMaintenancePeriodChange,
                        p is null ? null : new NextMaintenancePeriodChangeMessage(p.Begin, p.End))),
                _packageDetectionStatusChanges);
        }

        public IObservable<ClientMessage> Messages { get; }

        public void SendPackageDetectionStatusChangeMessage(PackageDetectionStatusChangeMessage message)
        {
            _packageDetectionStatusChanges.OnNext(ToClientMessage(MessageType.PackageDetectionStatusChange, message));
        }

        /// <summary>
        /// JSON as MessageFactory reads it; a null message is sent as "null".
        /// </summary>
        private static ClientMessage ToClientMessage(MessageType type, Message? message)
            => new() { Type = type, Json = JsonSerializer.Serialize(message, message?.GetType() ?? typeof(Message)) };
    }
}
