using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.InstallerService;
using Selratia.Agent.Service.Helpers;
using Microsoft.Extensions.Hosting;

namespace Selratia.Agent.Service
{
    /// <summary>
    /// Once the agent is configured, runs the evaluation cycle until the service stops. The cycle
    /// waits on a handle, so it gets a thread of its own.
    /// </summary>
    public class EvaluationCycleWorker : BackgroundService
    {
        private readonly EvaluationCycleScheduler _evaluationCycleScheduler;
        private readonly IRegistration _registration;

        public EvaluationCycleWorker(EvaluationCycleScheduler evaluationCycleScheduler, IRegistration registration)
        {
            _evaluationCycleScheduler = Guard.Against.Null(evaluationCycleScheduler, nameof(evaluationCycleScheduler));
            _registration = Guard.Against.Null(registration, nameof(registration));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await _registration.WaitConfigured(stoppingToken);
            await _evaluationCycleScheduler.Init(stoppingToken);
            await Task.Run(() => _evaluationCycleScheduler.Process(stoppingToken), stoppingToken);
        }
    }
}
