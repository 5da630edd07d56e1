/*
 * Re-runs package detection for stored packages that have a detection method and belong to at
 * least one deployment. When an id is given, only that deployment's packages are checked. New
 * statuses are set on tracked entities and saved in one SaveChanges, together with the full-cycle
 * timestamp. Only after the save are they published as events, so handlers see saved state.
 */
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Events;
using Selratia.Agent.Domain.Entities.Packages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Selratia.Agent.Application.InstallerService;

public partial class EvaluationCycleScheduler
{
    /// <summary>
    /// Detects again the packages of every deployment, or of the one named. Changed statuses are
    /// stored and then announced; only a full cycle moves LastEvaluationCycle.
    /// </summary>
    private async Task Reevaluate(CancellationToken cancellationToken, int? deploymentId)
    {
        _logger.LogInformation("Оценка развертываний: {Deployments}...", deploymentId?.ToString() ?? "все");

        using var scope = _serviceScopeFactory.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<IAgentDbContext>();
        var packages = await dbContext.Packages
            .Where(p => p.DetectionMethod != null
                && p.Deployments.Any(d => deploymentId == null || d.Id == deploymentId))
            .ToListAsync(cancellationToken);

        var changed = new List<Domain.Entities.Package>();
        foreach (var package in packages)
        {
            var status = await _packageDetectionService.Detect(DetectionMethodFactory.Create(package.DetectionMethod));
            if (package.DetectionStatus != status)
            {
                package.DetectionStatus = status;
                changed.Add(package);
            }
        }

        if (deploymentId is null)
        {
            var appSetting = await dbContext.AppSettings.FirstAsync(cancellationToken);
            appSetting.LastEvaluationCycle = DateTime.UtcNow;
            // The in-memory copy is set before saving; if SaveChangesAsync throws, it is ahead of
            // the stored value.
            _lastEvaluated = appSetting.LastEvaluationCycle;
        }
        await dbContext.SaveChangesAsync(cancellationToken);

        foreach (var package in changed)
        {
            await _publisher.Publish(new PackageDetectionStatusChangedEvent(package), cancellationToken);
        }
    }
}
