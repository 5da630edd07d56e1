/*
 * Forwards each deployments-changed notification to the deployments scheduler, handing it the time
 * the change was triggered.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Events;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.EventHandlers
{
    public class DeploymentsChangedEventHandler : INotificationHandler<DeploymentsChangedEvent>
    {
        private readonly ILogger<DeploymentsChangedEventHandler> _logger;
        /// <summary>
        /// The scheduler is injected as a concrete class, not an interface.
        /// </summary>
        private readonly DeploymentsScheduler _deploymentsScheduler;

        public DeploymentsChangedEventHandler(ILogger<DeploymentsChangedEventHandler> logger, DeploymentsScheduler deploymentsScheduler)
        {
            _logger = Guard.Against.Null(logger);
            _deploymentsScheduler = Guard.Against.Null(deploymentsScheduler);
        }

        /// <summary>
        /// Nothing is awaited here. The handler finishes as soon as OnDeploymentChanged returns.
        /// </summary>
        public async Task Handle(DeploymentsChangedEvent notification, CancellationToken cancellationToken)
        {
            _deploymentsScheduler.OnDeploymentChanged(notification.Triggered);
            
        }
    }
}
