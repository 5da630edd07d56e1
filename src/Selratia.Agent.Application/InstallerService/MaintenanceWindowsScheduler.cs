/*
 * Tracks when maintenance may run, based on maintenance windows fetched from a service. Update,
 * which Init calls with the current time, reloads the windows under a semaphore and publishes the
 * current or next period through a BehaviorSubject. A timer on each period's end recalculates the
 * following period, so the stream moves forward without further Update calls. IsMaintenancePeriod
 * turns each period into true once its begin has passed, and also yields true when there is no
 * period. _maintenanceWindows is null until the first Update, so the timer path only runs once a
 * period has been published.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.InstallerService;

public class MaintenanceWindowsScheduler
{
    private readonly ILogger<MaintenanceWindowsScheduler> _logger;
    private readonly IMaintenanceWindowService _maintenanceWindowService;
    private IReadOnlyCollection<MaintenanceWindow> _maintenanceWindows;
    /// <summary>
    /// Set at construction, so Update calls dated before the latest refresh are skipped, while
    /// equal times still refresh.
    /// </summary>
    private DateTime _lastUpdated = DateTime.UtcNow;
    private readonly SemaphoreSlim _updateLocker = new SemaphoreSlim(1, 1);
    private readonly object _updateMaintenancePeriodLocker = new object();

    /// <summary>
    /// Starts as null, meaning no period is known, and new subscribers get the latest value at
    /// once.
    /// </summary>
    private readonly BehaviorSubject<MaintenancePeriod> _maintenancePeriod = new(null);

    public MaintenanceWindowsScheduler(
        ILogger<MaintenanceWindowsScheduler> logger,
        IMaintenanceWindowService maintenanceWindowService)
    {
        _logger = Guard.Against.Null(logger);
        _maintenanceWindowService = Guard.Against.Null(maintenanceWindowService);

        // Switch drops the previous timer when a new period arrives, so only the latest period's
        // end triggers recalculation, and a null period maps to Never, so no timer runs.
        _maintenancePeriod
            .Select(p => p == null ? Observable.Never<long>() : Observable.Timer(p.End))
            .Switch()
            .Subscribe(_ => UpdateMaintenancePeriod());

        // For a period starting at 10:00 seen at 09:30 this emits false, then true at 10:00, and
        // DistinctUntilChanged drops repeats such as two active periods in a row.
        IsMaintenancePeriod = this.MaintenancePeriod
            .Select(p => p == null || p.Begin <= DateTimeOffset.UtcNow
                    ? Observable.Return(true)
                    : Observable.Concat(Observable.Return(false),
                                    Observable.Timer(p.Begin).Select(_ => true))
            )
            .Switch()
            .DistinctUntilChanged();
    }

    public IObservable<MaintenancePeriod> MaintenancePeriod { get => _maintenancePeriod.AsObservable(); }
    public IObservable<bool> IsMaintenancePeriod { get; private set; }

    public async Task Init(CancellationToken cancellationToken)
    {
        await Update(DateTime.UtcNow, cancellationToken);
    }

    private void UpdateMaintenancePeriod()
    {
        lock (_updateMaintenancePeriodLocker)
        {
            var next = CalculateNextPeriod(DateTimeOffset.UtcNow);
            // Records compare by value, so a recalculated period with the same Begin and End is
            // not published again and does not restart the end timer.
            if (next != _maintenancePeriod.Value)
            {
                _maintenancePeriod.OnNext(next);
            }
        }
    }

    public async Task Update(DateTime dateTime, CancellationToken cancellationToken = default)
    {
        await _updateLocker.WaitAsync();
        try
        {
            if (_lastUpdated > dateTime)
            {
                return;
            }

            _logger.LogInformation("Обновление окон обслуживания.");

            // The timestamp is taken before the fetch, so calls dated during the fetch still
            // trigger another refresh.
            _lastUpdated = DateTime.UtcNow;

            var r = await _maintenanceWindowService.GetMaintenanceWindows(cancellationToken);

            _maintenanceWindows = r.MaintenanceWindows
                .Select(mw => new MaintenanceWindow(
                        mw.EffectiveDate,
                        mw.Start,
                        mw.DurationMin,
                        mw.IsGMT,
                        mw.RecurrenceRule))
                .ToArray();

            UpdateMaintenancePeriod();
        }
        finally
        {
            _updateLocker.Release();
        }
    }
    /// <summary>
    /// Each candidate ends after from, so one with Begin before from is running, and running
    /// periods win by latest End. For 08:00–10:00 and 09:00–09:30 at 09:15 it picks 08:00–10:00,
    /// and with none running it picks the earliest Begin with the longer End on ties.
    /// </summary>
    private MaintenancePeriod CalculateNextPeriod(DateTimeOffset from)
    {
        var periods = _maintenanceWindows
                .Select(mw => mw.GetNextPeriod(from))
                .Where(p => p != null)
                .ToArray();
        if (periods.Length == 0)
        {
            return null;
        }

        var result = periods
               .Where(p => p.Begin < from)
               .OrderByDescending(p => p.End)
               .FirstOrDefault();

        return result != null
            ? result
            : periods.OrderBy(p => p.Begin).ThenByDescending(p => p.End).First();
    }
}

public record MaintenancePeriod(DateTimeOffset Begin, DateTimeOffset End);

public record MaintenanceWindow(
    DateOnly EffectiveDate,
    TimeOnly Start,
    int DurationMin,
    bool IsGMT,
    string RecurrenceRule)
{
    public MaintenancePeriod GetNextPeriod(DateTimeOffset from)
    {
        // IsGMT selects UTC, otherwise the machine's local zone.
        var timeZone = IsGMT ? TimeZoneInfo.Utc : TimeZoneInfo.Local;
        // The offset is the one in force on the start date, so daylight-saving time is kept.
        var begin = new DateTimeOffset(EffectiveDate.ToDateTime(Start), timeZone.GetUtcOffset(EffectiveDate.ToDateTime(Start)));
        if (RecurrenceRule == null)
        {
            var end = begin.AddMinutes(DurationMin);
            return end > from ? new MaintenancePeriod(begin, end) : null;
        }

        // Recurring windows never yield occurrences before their effective date.
        if (begin > from)
        {
            from = begin;
        }
        // Stepping back by the duration finds an occurrence that is still running: with Start
        // 02:00, 60 minutes and from 02:30, the search starts at 01:30 and returns 02:00–03:00.
        from = from.AddMinutes(-DurationMin);
        // The first five characters of RecurrenceRule are dropped and replaced by Start's second,
        // minute and hour, fitting Quartz's seconds-first field order.
        var cron = $"{Start.Second} {Start.Minute} {Start.Hour}" + RecurrenceRule[5..];
        var cronExpression = new Quartz.CronExpression(cron) { TimeZone = timeZone };
        var next = cronExpression.GetNextValidTimeAfter(from);
        // Null when the expression has no further fire time.
        return next == null ? null : new MaintenancePeriod(next.Value, next.Value.AddMinutes(DurationMin));
    }
}
