using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Selratia.Agent.Domain.Entities;

namespace Selratia.Agent.Infrastructure.Data;

public static class AgentDbContextInitializer
{
    /// <summary>
    /// Brings the SQLite database of "SelratiaAgentDatabase" to the last migration and makes sure
    /// its one settings row exists.
    /// </summary>
    public static async Task InitializeDatabaseAsync(this IHost host)
    {
        using var scope = host.Services.CreateScope();
        var logger = scope.ServiceProvider.GetRequiredService<ILogger<AgentDbContext>>();
        var dbContext = scope.ServiceProvider.GetRequiredService<AgentDbContext>();

        logger.LogInformation("Инициализация базы данных агента...");
        await dbContext.Database.MigrateAsync();
        if (!await dbContext.AppSettings.AnyAsync())
        {
            dbContext.AppSettings.Add(new AppSetting { Id = 1 });
            await dbContext.SaveChangesAsync();
        }
    }
}
