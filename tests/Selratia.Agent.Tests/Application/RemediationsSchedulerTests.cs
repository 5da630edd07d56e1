/*
 * Checks that a run-once remediation whose start time has already passed is not fired, as happens
 * when schedules are refreshed later. A listener on the Quartz scheduler records whichever comes
 * first, the trigger being finalized or a scheduler error, and the test expects finalization.
 */
using System.Collections.Specialized;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Quartz.Impl;
using Quartz.Listener;
using Remediations.Contracts;
using Selratia.Agent.Application.Remediations;

namespace Selratia.Agent.Tests.Application;

public class RemediationsSchedulerTests
{
    /// <summary>
    /// TrySetResult keeps only the first report and ignores later ones. The bool it returns is
    /// simply wrapped in the returned task.
    /// </summary>
    private class Outcome : SchedulerListenerSupport
    {
        public TaskCompletionSource<string> First { get; } = new();

        public override Task TriggerFinalized(ITrigger trigger, CancellationToken cancellationToken = default)
            => Task.FromResult(First.TrySetResult("finalized"));

        public override Task SchedulerError(string msg, SchedulerException cause, CancellationToken cancellationToken = default)
            => Task.FromResult(First.TrySetResult(msg));
    }

    [Fact]
    public async Task ARunOnceRemediationWhoseStartHasPassedIsNotRunAgain()
    {
        // A fresh instance name keeps the factory from handing back a scheduler that another test
        // has already created under the same name.
        var factory = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString() });
        var scheduler = await factory.GetScheduler();
        var outcome = new Outcome();
        scheduler.ListenerManager.AddSchedulerListener(outcome);
        var remediations = new RemediationsScheduler(NullLogger<RemediationsScheduler>.Instance, factory);
        await remediations.Initialization;

        // As on a refresh an hour after the remediation ran.
        await remediations.Schedule([new RemediationDeploymentDto
        {
            Id = 2, Name = "once", PackId = 2, DetectOnly = false, ScheduleType = RemediationScheduleType.RunOnce,
            StartAt = DateTimeOffset.UtcNow.AddHours(-1), StopAt = DateTimeOffset.UtcNow.AddDays(1), CronExpression = "", Comment = ""
        }], default);
        // The remediation is scheduled before the scheduler starts, so its past trigger is only
        // judged once Start runs.
        await scheduler.Start();
        try
        {
            // Running it would fail here, for this scheduler cannot make the job, and report an error.
            Assert.Equal("finalized", await outcome.First.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            // Shutdown runs even when the assert fails, so the scheduler's threads do not outlive
            // the test.
            await scheduler.Shutdown();
        }
    }
}
