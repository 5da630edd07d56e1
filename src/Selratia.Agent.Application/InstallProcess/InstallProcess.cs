/*
 * Registers the agent with the server, waits until the server approves it, and then runs an
 * ordered list of configuration steps, reporting each configuration status to the server, the
 * local settings row and the shared IRegistration. Install opens a service scope and stores its
 * database context in a field, which Register and WaitRegistration then use, so those two only
 * work while Install is running. Every server call goes through ResiliencePipeline, so
 * SetResilience must be called before Install for retries to apply. Subclasses add steps to the
 * front of ConfigureSteps, and the base Inventory step, which collects inventory and schedules a
 * daily repeat, therefore always runs last.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Exceptions;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Inventory.Commands.CollectInventory;
using Selratia.Agent.Application.Jobs;
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Retry;
using Quartz;

namespace Selratia.Agent.Application.InstallProcess
{
    /// <summary>
    /// Base installer: registers the agent, waits for approval, then runs ConfigureSteps in list
    /// order, reporting each status to the server and to local settings. A run that already reached
    /// Success does nothing.
    /// </summary>
    public abstract class InstallProcess
    {
        protected readonly ILogger<InstallProcess> _logger;
        protected readonly IRegistration _registration;
        protected readonly InstallationOptions _options;
        protected readonly IAgentService _agentService;
        protected readonly ISender _mediator;
        protected readonly ISchedulerFactory _schedulerFactory;
        protected readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Set at the start of each Install from a new scope and disposed with that scope, so any
        /// use outside Install sees a disposed or null context.
        /// </summary>
        private IAgentDbContext _dbContext;

        /// <summary>
        /// Empty runs each server call once and lets its exceptions propagate unchanged.
        /// </summary>
        public ResiliencePipeline ResiliencePipeline { get; private set; } = ResiliencePipeline.Empty;
        /// <summary>
        /// Raised after registration changes; the default does nothing, so callers replace it to
        /// react to Pending or Accepted.
        /// </summary>
        public Func<RegistrationStatus, Task> Registered { get; set; } = _ => Task.CompletedTask;

        public InstallProcess(
            ILogger<InstallProcess> logger,
            IRegistration registration,
            IOptions<InstallationOptions> options,
            IAgentService agentService,
            ISender mediator,
            ISchedulerFactory schedulerFactory,
            IServiceScopeFactory serviceScopeFactory)
        {
            _logger = Guard.Against.Null(logger);
            _registration = Guard.Against.Null(registration);
            // The options value is read once here and is not null-checked like the other
            // dependencies.
            _options = options.Value;
            _agentService = Guard.Against.Null(agentService);
            _mediator = Guard.Against.Null(mediator);
            _schedulerFactory = Guard.Against.Null(schedulerFactory);
            _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory);

            // Only Inventory is added here, and subclasses call AddFirst after this constructor,
            // so their steps come before it and the last one they add runs first.
            ConfigureSteps = new LinkedList<(Func<CancellationToken, Task>, string)>();
            ConfigureSteps.AddFirst((Inventory, "Конфигурация и сбор инвентарной информации"));
        }

        /// <summary>
        /// Each entry pairs a step delegate with the name used in logs and in the failure
        /// description; Install walks it from head to tail.
        /// </summary>
        protected LinkedList<(Func<CancellationToken, Task>, string)> ConfigureSteps { get; private set; }

        public void SetResilience(bool resilience)
        {
            // With resilience on, only CommunicationException is retried, up to int.MaxValue times
            // and waiting DelayRetryApiRequest between attempts, so in practice a call retries
            // until it succeeds or the token is cancelled; other exceptions fail at once.
            ResiliencePipeline = resilience ?
                new ResiliencePipelineBuilder().AddRetry(new RetryStrategyOptions()
                {
                    MaxRetryAttempts = int.MaxValue,
                    ShouldHandle = new PredicateBuilder().Handle<CommunicationException>(),
                    Delay = _options.DelayRetryApiRequest
                }).Build() :
                ResiliencePipeline.Empty;
        }

        public async Task Install(RegisterParams registerParams, CancellationToken cancellationToken = default)
        {
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            _dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
            // FirstAsync throws if the settings table has no row, so a settings row must exist
            // before Install.
            AppSetting appSetting = await _dbContext.AppSettings.FirstAsync(cancellationToken);

            // The order is server first, then the local row, then memory; if the server call
            // throws, the local and in-memory status stay unchanged.
            async Task UpdateConfigurationStatus(ConfigurationStatus configurationStatus, string? configurationDesc = null)
            {
                await ResiliencePipeline.ExecuteAsync(async ct =>
                    await _agentService.UpdateConfigurationStatus(configurationStatus, configurationDesc, ct)
                , cancellationToken);
                appSetting.ConfigurationStatus = configurationStatus;
                appSetting.ConfigurationDesc = configurationDesc;
                await _dbContext.SaveChangesAsync(cancellationToken);
                _registration.ConfigurationStatus = configurationStatus;
            }

            // The decision uses the in-memory IRegistration state rather than the row just loaded,
            // so the two must already agree.
            if (_registration.ConfigurationStatus != ConfigurationStatus.Success)
            {
                // Accepted or any other status falls through, and configuration starts at once.
                switch (_registration.RegistrationStatus)
                {
                    case RegistrationStatus.None:
                        await Register(registerParams, cancellationToken);
                        break;
                    case RegistrationStatus.Pending:
                        await WaitRegistration(registerParams, cancellationToken);
                        break;
                }

                // InProgress is reported only after registration is Accepted, because Register and
                // WaitRegistration return only then.
                await UpdateConfigurationStatus(ConfigurationStatus.InProgress);

                _logger.LogInformation("Конфигурация агента...");
                foreach ((Func<CancellationToken, Task> step, string stepName) in ConfigureSteps)
                {
                    try
                    {
                        _logger.LogInformation($"{stepName}...");
                        // Each step gets the caller's token, so cancelling stops the current step
                        // and, through the catch, marks the run Failed.
                        await step(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"При конфигурации агента произошла ошибка. Этап: {stepName}.");
                        // The description embeds ex.ToString(), including the stack trace; if this
                        // status update itself throws, that exception replaces the step's error.
                        await UpdateConfigurationStatus(ConfigurationStatus.Failed, $"Ошибка конфигурации. Этап: {stepName}. Детали: {ex}");
                        // Rethrown after recording Failed, so the steps after the failed one never
                        // run and Success is never set.
                        throw;
                    }
                }
                await UpdateConfigurationStatus(ConfigurationStatus.Success);
            }
        }

        private async Task Register(RegisterParams registerParams, CancellationToken cancellationToken)
        {
            RegisterReply r = await ResiliencePipeline.ExecuteAsync(async ct =>
                await _agentService.Register(registerParams, ct), cancellationToken);

            // A reply with Accepted false is stored as Pending, and the agent id and secret are
            // saved in both cases.
            RegistrationStatus registrationStatus = r.Accepted ? RegistrationStatus.Accepted : RegistrationStatus.Pending;
            AppSetting appSetting = await _dbContext.AppSettings.FirstAsync(cancellationToken);
            appSetting.AgentId = r.AgentId;
            appSetting.AgentSecret = r.Secret;
            appSetting.RegistrationStatus = registrationStatus;
            await _dbContext.SaveChangesAsync(cancellationToken);
            _registration.Id = appSetting.AgentId;
            _registration.Secret = appSetting.AgentSecret;
            _registration.RegistrationStatus = appSetting.RegistrationStatus;
            // Invoked with Pending here, and then again with Accepted once approval
            // arrives.
            await Registered(registrationStatus);

            // For Pending, WaitRegistration raises Registered a second time, this time with
            // Accepted.
            if (registrationStatus == RegistrationStatus.Pending)
            {
                await WaitRegistration(registerParams, cancellationToken);
            }
        }

        private async Task WaitRegistration(RegisterParams registerParams, CancellationToken cancellationToken)
        {
            // The loop ends only when Reregister returns true; cancellation ends it by throwing
            // from the pipeline or from Task.Delay.
            while (true)
            {
                var r = await ResiliencePipeline.ExecuteAsync(async ct =>
                    await _agentService.Reregister(registerParams, ct), cancellationToken);
                if (r)
                {
                    AppSetting appSetting = await _dbContext.AppSettings.FirstAsync(cancellationToken);
                    appSetting.RegistrationStatus = RegistrationStatus.Accepted;
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    _registration.RegistrationStatus = appSetting.RegistrationStatus;
                    break;
                }
                // The delay applies only between negative answers, separately from the pipeline's
                // own retry delay for failed calls.
                await Task.Delay(_options.DelayRetryRegistrationResultRequest, cancellationToken);
            }

            // When Install goes straight to this method for a Pending agent, Registered is raised
            // only once, with Accepted.
            await Registered(RegistrationStatus.Accepted);
        }

        private async Task Inventory(CancellationToken cancellationToken)
        {
            // The pipeline is passed into the command, so inventory collection uses the same retry
            // policy as this process.
            await _mediator.Send(new CollectInventoryCommand(ResiliencePipeline), cancellationToken);
            var rnd = new Random();
            // Random.Next excludes its upper bound, so the hour is 10 to 17 and the minute is 0 to
            // 59; for example, Next values of 13 and 7 give a daily run at 13:07.
            TimeOnly time = new(rnd.Next(10, 18), rnd.Next(0, 60));
            var trigger = TriggerBuilder.Create()
                .ForJob(CollectInventoryJob.ScheduleJobKey)
                .WithIdentity(CollectInventoryJob.RegularTriggerKey)
                .WithDailyTimeIntervalSchedule(s => s.WithInterval(24, IntervalUnit.Hour)
                    .OnEveryDay()
                    .StartingDailyAt(TimeOfDay.HourAndMinuteOfDay(time.Hour, time.Minute)))
                .Build();
            _logger.LogInformation($"Запланирован ежедневный сбор инвентарной информации в {time}.");
            IScheduler scheduler = await _schedulerFactory.GetScheduler(cancellationToken);
            // ScheduleJob(trigger) attaches the trigger to the job under ScheduleJobKey, so that
            // job must already be stored in the scheduler.
            await scheduler.ScheduleJob(trigger, cancellationToken);
        }
    }
}
