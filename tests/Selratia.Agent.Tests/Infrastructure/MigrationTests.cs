/*
 * Starts the test host, which creates and migrates a new SQLite file, then lists the QRTZ tables
 * from sqlite_master to check that the migrations also build Quartz's persistent job store.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Infrastructure.Data;

namespace Selratia.Agent.Tests.Infrastructure;

public class MigrationTests
{
    [Fact]
    public async Task TheMigratedDatabaseHoldsQuartzsPersistentStore()
    {
        using var host = await TestHost.Start(new FakeServer(), new FakeCommandService());
        using var scope = host.Services.CreateScope();

        // SqlQuery of a scalar reads a column named Value, hence the alias.
        var tables = await scope.ServiceProvider.GetRequiredService<AgentDbContext>().Database
            .SqlQuery<string>($"SELECT name AS Value FROM sqlite_master WHERE type = 'table' AND name LIKE 'QRTZ%' ORDER BY name")
            .ToListAsync();

        Assert.Equal(["QRTZ_BLOB_TRIGGERS", "QRTZ_CALENDARS", "QRTZ_CRON_TRIGGERS", "QRTZ_FIRED_TRIGGERS", "QRTZ_JOB_DETAILS", "QRTZ_LOCKS",
            "QRTZ_PAUSED_TRIGGER_GRPS", "QRTZ_SCHEDULER_STATE", "QRTZ_SIMPLE_TRIGGERS", "QRTZ_SIMPROP_TRIGGERS", "QRTZ_TRIGGERS"], tables);
    }
}
