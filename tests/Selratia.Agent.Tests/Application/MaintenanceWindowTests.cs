/*
 * Checks how a maintenance window turns into its next period, and how the scheduler picks one
 * period from those the server sends. The window tests call GetNextPeriod at fixed instants, so
 * expected begins and ends are written as hours added to Day. The scheduler test places windows
 * relative to the current time and compares in minutes. The test that changes the process's time
 * zone sits in a collection of its own and restores TZ when it is done.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;
using Selratia.Agent.Application.InstallerService;

namespace Selratia.Agent.Tests.Application;

public class MaintenanceWindowTests
{
    /// <summary>
    /// Midnight UTC at the start of a Monday; every other instant in these tests is built by adding
    /// hours to it.
    /// </summary>
    private static readonly DateTimeOffset Day = new(2026, 12, 14, 0, 0, 0, TimeSpan.Zero);

    [Fact]
    public void GetNextPeriod_WithoutRecurrence_IsTheWindowUntilItEnds()
    {
        var window = new MaintenanceWindow(new DateOnly(2026, 12, 14), new TimeOnly(22, 0), 120, true, null);

        Assert.Equal(new MaintenancePeriod(Day.AddHours(22), Day.AddHours(24)), window.GetNextPeriod(Day.AddHours(23)));
        // At 24:00 the 22:00 window has just ended, so its end is not part of the period, and
        // without a recurrence no period follows.
        Assert.Null(window.GetNextPeriod(Day.AddHours(24)));
    }

    [Fact]
    public void GetNextPeriod_WithRecurrence_TakesTheRunningOrNextOccurrence()
    {
        // The expression picks weekdays. In both asserts the begin still comes from the window's
        // 22:00 start time.
        var window = new MaintenanceWindow(new DateOnly(2026, 12, 1), new TimeOnly(22, 0), 120, true, "* * * ? * MON-FRI");

        // Monday the 14th: the evening window of that day while it runs.
        Assert.Equal(new MaintenancePeriod(Day.AddHours(22), Day.AddHours(24)), window.GetNextPeriod(Day.AddHours(23)));
        // Nothing recurs before the effective date.
        Assert.Equal(new DateTimeOffset(2026, 12, 1, 22, 0, 0, TimeSpan.Zero), window.GetNextPeriod(Day.AddMonths(-2))!.Begin);
    }

    [Collection(nameof(LocalTimeZone))]
    public class InLocalTime
    {
        [Fact]
        public void GetNextPeriod_TakesTheOffsetInForceOnItsDate()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // TimeZoneInfo caches the local zone, so the cache is cleared for the new TZ to take
            // effect.
            TimeZoneInfo.ClearCachedData();
            try
            {
                // Berlin keeps summer time (+02:00) in July, though its base offset is +01:00.
                var window = new MaintenanceWindow(new DateOnly(2027, 7, 1), new TimeOnly(10, 0), 60, false, null);
                // 10:00 at +02:00 is 08:00 UTC; with the base offset of +01:00 it would be 09:00.
                // Day lies before the effective date, so this is the window's first period.
                Assert.Equal(new DateTimeOffset(2027, 7, 1, 8, 0, 0, TimeSpan.Zero), window.GetNextPeriod(Day)!.Begin);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }

    /// <summary>
    /// Arguments are minutes from now. First row: the windows run -30..30 and -10..110; both have
    /// begun, so -10..110 wins because it ends later. Second row: 30..90 and 90..150; neither has
    /// begun, so 30..90 wins because it begins first.
    /// </summary>
    [Theory]
    [InlineData(-30, 60, -10, 120, -10, 110)]   // both begun: the one ending last
    [InlineData(30, 60, 90, 60, 30, 90)]        // none begun: the earliest
    public async Task Scheduler_ChoosesAmongThePeriods(int begin1, int length1, int begin2, int length2, int expectedBegin, int expectedEnd)
    {
        var now = DateTimeOffset.UtcNow;
        var server = new FakeServer();
        server.MaintenanceWindows.AddRange(new[] { (begin1, length1), (begin2, length2) }.Select(w =>
        {
            // Each start is split into a UTC date and a UTC time, and IsGMT is set, so the
            // scheduler reads them back as the same instant.
            var start = now.AddMinutes(w.Item1);
            return new GetMaintenanceWindowsResult.MaintenanceWindow
            {
                EffectiveDate = DateOnly.FromDateTime(start.UtcDateTime),
                Start = TimeOnly.FromDateTime(start.UtcDateTime),
                DurationMin = w.Item2,
                IsGMT = true
            };
        }));
        using var host = await TestHost.Start(server, new FakeCommandService());
        var scheduler = host.Services.GetRequiredService<MaintenanceWindowsScheduler>();

        await scheduler.Init(default);

        var period = await scheduler.MaintenancePeriod.FirstAsync();
        // The tolerance of 0.02 minutes, about a second, covers the time between taking now and
        // reading the period.
        Assert.Equal(expectedBegin, (period.Begin - now).TotalMinutes, 0.02);
        Assert.Equal(expectedEnd, (period.End - now).TotalMinutes, 0.02);
    }
}

/// <summary>
/// Tests that change the process's local time zone run alone.
/// </summary>
[CollectionDefinition(nameof(LocalTimeZone), DisableParallelization = true)]
public class LocalTimeZone;
