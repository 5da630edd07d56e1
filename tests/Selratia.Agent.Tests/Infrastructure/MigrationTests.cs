using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;

namespace Selratia.Agent.Tests.Infrastructure;

public class MigrationTests
{
    public class SignalJob : IJob
    {
        public static readonly TaskCompletionSource Fired = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task Execute(IJobExecutionContext context)
        {
            Fired.TrySetResult();
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task TheMigratedDatabaseHoldsQuartzsPersistentStore()
    {
        using var host = await TestHost.Start(new FakeServer(), new FakeCommandService());
        var connectionString = host.Services.GetRequiredService<IConfiguration>().GetConnectionString("SelratiaAgentDatabase");
        await using var provider = new ServiceCollection()
            .AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance)
            .AddQuartz(q => q.UsePersistentStore(c =>
            {
                c.UseProperties = true;
                c.UseMicrosoftSQLite(sqlite =>
                {
                    sqlite.UseDriverDelegate<Quartz.Impl.AdoJobStore.SQLiteDelegate>();
                    sqlite.ConnectionString = connectionString!;
                });
                c.UseSystemTextJsonSerializer();
            }))
            .BuildServiceProvider();
        var scheduler = await provider.GetRequiredService<ISchedulerFactory>().GetScheduler();
        await scheduler.Start();

        var job = JobBuilder.Create<SignalJob>().WithIdentity("signal").UsingJobData("Name", "value").StoreDurably().Build();
        await scheduler.ScheduleJob(job, TriggerBuilder.Create().StartNow().Build());
        await SignalJob.Fired.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal("value", (await scheduler.GetJobDetail(job.Key))!.JobDataMap.GetString("Name"));
        await scheduler.Shutdown(true);
    }
}
