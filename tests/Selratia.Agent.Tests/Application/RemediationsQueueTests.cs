/*
 * Checks that the remediations queue runs each detection, runs the fix when detection exits with
 * 1, and stops taking items once the time budget passed to Process is spent. xUnit makes a new
 * class instance for each test, so every test gets its own FakeCommandService, and that object's
 * Calls list shows what ran.
 */
using Microsoft.Extensions.DependencyInjection;
using Remediations.Contracts;
using Selratia.Agent.Application.Remediations;

namespace Selratia.Agent.Tests.Application;

public class RemediationsQueueTests
{
    private readonly FakeCommandService _commands = new();

    private static RemediationDto Remediation(int id) => new()
    {
        Id = id,
        Name = $"r{id}",
        Order = id,
        DetectionScript = new ScriptDataDto { Id = id * 10, Extension = "sh", Body = "", CommandLine = $"detect{id}" },
        RemediationScript = new ScriptDataDto { Id = id * 10 + 1, Extension = "sh", Body = "", CommandLine = $"fix{id}" }
    };

    /// <summary>
    /// Enqueues remediations 1 to count in that order before Process starts. Each one's Order
    /// equals its Id.
    /// </summary>
    private async Task<List<RemediationScriptsResult>> Process(TimeSpan timeout, bool detectOnly, int count)
    {
        using var host = await TestHost.Start(new FakeServer(), _commands);
        var queue = host.Services.GetRequiredService<IRemediationsQueue>();
        for (var id = 1; id <= count; id++)
        {
            queue.Enqueue(Remediation(id));
        }
        return await queue.Process(timeout, detectOnly, default);
    }

    [Fact]
    public async Task Process_FixesWhatDetectionFindsAndStopsWhenTheBudgetIsSpent()
    {
        _commands.ExitCodes["detect1"] = 1;
        // At 60 ms per command, the second command already takes the total past the 100 ms budget.
        _commands.Duration = TimeSpan.FromMilliseconds(60);

        var results = await Process(TimeSpan.FromMilliseconds(100), false, 3);

        // The first remediation runs detection and fix (about 120 ms), which spends the budget.
        Assert.Equal(["detect1", "fix1"], _commands.Calls);
        var result = Assert.Single(results);
        Assert.Equal((1, 1, 0), (result.RemediationId, result.DetectionResult!.ExitCode, result.RemediationResult!.ExitCode));
        // FakeCommandService answers each line with "out of" plus the line, so this shows that the
        // fix's own output is kept.
        Assert.Equal("out of fix1", result.RemediationResult.StandardOutput);
    }

    [Fact]
    public async Task Process_RunsEveryItemWithinTheBudgetAndOnlyDetectsWhenAsked()
    {
        _commands.ExitCodes["detect2"] = 1;

        // The queue runs in detect-only mode. detect2 exits with 1, yet no fix runs, and the
        // one-minute budget lets all three remediations finish in queue order.
        var results = await Process(TimeSpan.FromMinutes(1), true, 3);

        Assert.Equal(["detect1", "detect2", "detect3"], _commands.Calls);
        Assert.Equal([1, 2, 3], results.Select(r => r.RemediationId));
        Assert.All(results, r => Assert.Null(r.RemediationResult));
    }
}
