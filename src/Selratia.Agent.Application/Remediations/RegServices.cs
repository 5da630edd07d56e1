/*
 * Registers the remediation services: one shared script cache, plus a new queue and scheduler for
 * each resolution.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Selratia.Agent.Application.Remediations;

static class RegServices
{
    public static IServiceCollection AddRemediations(this IServiceCollection services)
    {
        services.AddSingleton<IScriptsCache, ScriptsCache>();
        // The queue keeps its pending items and results in the instance, so each resolution starts
        // empty.
        services.AddTransient<IRemediationsQueue, RemediationsQueue>();
        services.AddTransient<IRemediationsScheduler, RemediationsScheduler>();
        return services;
    }
}
