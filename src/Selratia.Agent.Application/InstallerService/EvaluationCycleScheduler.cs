/*
 * Schedules re-evaluation of deployments. Process loops, waiting until the configured delay after
 * the last evaluation time has passed or until Force signals the event, and then drains a queue,
 * calling Reevaluate for each entry. Force callers and the loop share the queue and the
 * manual-reset event, and a one-slot semaphore guards both. Init must complete before Process so
 * the wait is measured from the stored timestamp.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Selratia.Agent.Application.InstallerService;

public partial class EvaluationCycleScheduler
{
    private readonly ILogger<EvaluationCycleScheduler> _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly PackageInstallationOptions _options;
    private readonly IPackageDetectionService _packageDetectionService;
    private readonly IPublisher _publisher;
    /// <summary>
    /// Init sets this from the stored settings, and Process adds DelayEvaluationCycle to it to find
    /// the next due time.
    /// </summary>
    private DateTime _lastEvaluated;
    private readonly SemaphoreSlim _semaphoreSlim = new(1, 1);
    /// <summary>
    /// A null entry stands for a full cycle, and an integer stands for one deployment id.
    /// </summary>
    private readonly Queue<int?> _queue = new();
    /// <summary>
    /// Enqueue sets this when it queues an entry, and only TryDequeue resets it, on finding the
    /// queue empty, so Force wakes the wait in Process early.
    /// </summary>
    private readonly ManualResetEventSlim _manualResetEventSlim = new(false);

    public EvaluationCycleScheduler(ILogger<EvaluationCycleScheduler> logger, IServiceScopeFactory serviceScopeFactory,
        IOptions<PackageInstallationOptions> options, IPackageDetectionService packageDetectionService,
        IPublisher publisher)
    {
        _logger = Guard.Against.Null(logger, nameof(logger));
        _serviceScopeFactory = Guard.Against.Null(serviceScopeFactory, nameof(serviceScopeFactory));
        _options = options.Value;
        _packageDetectionService = Guard.Against.Null(packageDetectionService, nameof(packageDetectionService));
        _publisher = Guard.Against.Null(publisher, nameof(publisher));
    }

    public async Task Init(CancellationToken cancellationToken)
    {
        // FirstAsync throws if AppSettings has no rows.
        _lastEvaluated = await GetLastEvaluated(cancellationToken);
    }

    public async Task Process(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var now = DateTime.UtcNow;
                // For example, a last evaluation at 10:00 with a 30-minute delay at 10:20 gives a
                // 10-minute wait; once past due, the delay stays zero and WaitAny returns at once.
                var next = _lastEvaluated.Add(_options.DelayEvaluationCycle);
                var delay = TimeSpan.Zero;
                if (next > now)
                {
                    delay = next - now;
                }

                var index = WaitHandle.WaitAny(
                    new[] { stoppingToken.WaitHandle, _manualResetEventSlim.WaitHandle },
                    delay
                );
                // Only a timeout queues a full cycle; a wake from the event just drains what Force
                // queued.
                if (index == WaitHandle.WaitTimeout)
                {
                    Enqueue();
                }

                if(stoppingToken.IsCancellationRequested)
                {
                    break;
                }
                
                // Draining ends when TryDequeue finds the queue empty and resets the event, so the
                // next WaitAny blocks again.
                while (TryDequeue(out var deploymentId))
                {
                    await Reevaluate(stoppingToken, deploymentId);
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Other errors are logged and retried after five minutes; cancellation during that
                // pause ends the loop.
                _logger.LogError(ex,
                    "При оценке развертываний произошла ошибка. Повторная попытка будет произведена через 5 минут.");
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
                }
                catch
                {
                    break;
                }
            }
        }
    }

    private async Task<DateTime> GetLastEvaluated(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        return await dbContext.AppSettings.Select(s => s.LastEvaluationCycle).FirstAsync(cancellationToken);
    }

    private void Enqueue(int? deploymentId = null)
    {
        _semaphoreSlim.Wait();
        try
        {
            // A full cycle covers every deployment, so pending entries are cleared; a duplicate id
            // returns without queuing or signalling.
            if (deploymentId is null)
            {
                _queue.Clear();
            }
            else if (_queue.Contains(deploymentId))
            {
                return;
            }
            _queue.Enqueue(deploymentId);
            _manualResetEventSlim.Set();
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }
    
    private bool TryDequeue(out int? deploymentId)
    {
        _semaphoreSlim.Wait();
        try
        {
            if(_queue.Count == 0)
            {
                deploymentId = null;
                // The reset happens under the semaphore, so an Enqueue cannot set the event
                // between the empty check and the reset.
                _manualResetEventSlim.Reset();
                return false;
            }
            deploymentId = _queue.Dequeue();
            return true;
        }
        finally
        {
            _semaphoreSlim.Release();
        }
    }

    public void Force()
    {
        Enqueue();
    }

    public void Force(int deploymentId)
    {
        Enqueue(deploymentId);
    }
}
