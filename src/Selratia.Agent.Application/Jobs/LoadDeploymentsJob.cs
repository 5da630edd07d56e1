/*
 * Quartz job that pulls the current deployment list from the deployment service and merges it into
 * the local database, matching rows by Id: first the packages those deployments reference, then
 * the deployments themselves. When the merge leaves tracked changes, it saves them, publishes one
 * DeploymentsChangedEvent and then one PackageDetectionStatusChangedEvent for each package whose
 * DetectionStatus was modified and whose Id was not 0. On any failure it waits, then asks Quartz
 * to refire the same firing at once, so the job keeps retrying until a run succeeds.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using Selratia.Agent.Application.Events;
using Selratia.Agent.Application.Extensions;
using Selratia.Agent.Domain.Entities;
using Selratia.Agent.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;
using Ardalis.GuardClauses;
using AutoMapper;
using MediatR;

namespace Selratia.Agent.Application.Jobs;

[DisallowConcurrentExecution]
public class LoadDeploymentsJob : IJob
{
    public static readonly JobKey Key = new("LoadDeployments");
    public static readonly JobKey ScheduleJobKey = new("ScheduleLoadDeployments");
    private readonly ILogger<LoadDeploymentsJob> _logger;
    private readonly IDeploymentService _deploymentService;
    private readonly IAgentDbContext _dbContext;
    private readonly IMapper _mapper;
    private readonly IPublisher _publisher;

    public LoadDeploymentsJob(
        ILogger<LoadDeploymentsJob> logger,
        IDeploymentService deploymentService,
        IAgentDbContext dbContext,
        IMapper mapper,
        IPublisher publisher)
    {
        _logger = Guard.Against.Null(logger);
        _deploymentService = Guard.Against.Null(deploymentService);
        _dbContext = Guard.Against.Null(dbContext);
        _mapper = Guard.Against.Null(mapper);
        _publisher = Guard.Against.Null(publisher);
    }

    public async Task Execute(IJobExecutionContext context)
    {
        _logger.LogInformation("Обновление развертываний...");
        try
        {
            var ct = context.CancellationToken;
            var result = await _deploymentService.GetDeployments(ct);
            // Distinct collapses a package shared by several deployments, so Merge does not
            // receive the same package twice, as far as Package equality detects repeats.
            await _dbContext.Packages.Merge(result.Deployments.Select(d => d.Package).Distinct().ToArray(), (s, d) => s.Id == d.Id, _mapper, ct);
            await _dbContext.Deployments.Merge(result.Deployments, (s, d) => s.Id == d.Id, _mapper, ct);
            bool hasChanges = _dbContext.HasChanges();
            if (hasChanges)
            {
                _logger.LogDebug("В развертываниях есть изменения.");

                // Captured before the save, because SaveChangesAsync resets the modified state.
                Domain.Entities.Package[] detectionStatusChanges = _dbContext
                    .GetChangedEntities<Domain.Entities.Package>(e => e.Property(p => p.DetectionStatus).IsModified && e.Entity.Id != 0)
                    .ToArray();

                await _dbContext.SaveChangesAsync(ct);
                await _publisher.Publish(new DeploymentsChangedEvent(DateTime.UtcNow));

                // Events go out only after the save succeeded, and only for packages whose Id was
                // nonzero when the changes were captured.
                foreach (Domain.Entities.Package p in detectionStatusChanges)
                {
                    await _publisher.Publish(new PackageDetectionStatusChangedEvent(p));
                }
            }
            else
            {
                _logger.LogDebug("В развертываниях нет изменений.");
            }
        }
        catch (Exception ex)
        {
            // The first failure (RefireCount 0) waits 5 seconds and later ones wait 5 minutes; for
            // example, a lasting outage gives one retry after about 5 s, then one every 5 min.
            TimeSpan delay = context.RefireCount == 0 ? TimeSpan.FromSeconds(5) : TimeSpan.FromMinutes(5);
            await Task.Delay(delay);
            // refireImmediately makes Quartz rerun this firing and raise RefireCount, so the delay
            // above is what spaces the retries.
            throw new JobExecutionException("При обновлении развертываний произошла ошибка.", ex, refireImmediately: true);
        }
    }
}
