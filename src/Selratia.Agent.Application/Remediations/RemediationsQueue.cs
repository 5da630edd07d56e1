using System.Diagnostics;
using Ardalis.GuardClauses;
using AutoMapper;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;
using Remediations.Contracts;

namespace Selratia.Agent.Application.Remediations;

public class RemediationsQueue : IRemediationsQueue
{
    private readonly ILogger<RemediationsQueue> _logger;
    private readonly ICommandService _command;
    private readonly IMapper _mapper;
    private readonly string _workDir;
    private readonly Queue<RemediationDto> _queue = new();
    private readonly List<RemediationScriptsResult> _results = new();

    public RemediationsQueue(
        ILogger<RemediationsQueue> logger,
        ICommandService command,
        IScriptsCache cache,
        IMapper mapper)
    {
        _logger = logger;
        _command = command;
        _mapper = mapper;
        _workDir = cache.CacheDir;
        Guard.Against.NullOrEmpty(_workDir);
    }

    public void Enqueue(RemediationDto remediation) => _queue.Enqueue(remediation);

    public async Task<List<RemediationScriptsResult>> Process(TimeSpan timeout, bool detectOnly, CancellationToken ct)
    {
        var remediationTimeout = timeout;
        // The budget drops by the wall time of each remediation. Only when it is used up and work
        // remains does the loop stop early. For example, with 10 minutes and runs of 4 and 7, a
        // third item is skipped, but the last item always runs even on a negative budget.
        while (_queue.TryDequeue(out var r))
        {
            using var _ = _logger.BeginScope("{remediationId}", r.Id);
            var spent = await RunRemediation(r, remediationTimeout, detectOnly, ct);
            remediationTimeout -= spent;
            if (remediationTimeout <= TimeSpan.Zero && _queue.Count > 0)
            {
                _logger.LogWarning("Timeout exceeded");
                break;
            }
        }

        // Returns a copy, so later runs of this instance do not change a list already handed out.
        return new(_results);
    }

    /// <summary>
    /// Запукет ремедиацию
    /// </summary>
    /// <param name="remediation"></param>
    /// <param name="timeout">таймаут на исполнение (обновляется после каждого запуска RemediationQueue)</param>
    /// <param name="detectOnly">флаг, указывающий исполнять ли ремедиацию или же только детекцию</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<TimeSpan> RunRemediation(RemediationDto remediation, TimeSpan timeout,
        bool detectOnly, CancellationToken cancellationToken)
    {
        var res = new RemediationScriptsResult(remediation);
        var timer = Stopwatch.StartNew();
        try
        {
            // detection
            res.DetectionResult =
                _mapper.Map<RunCommandResultDto>(await _command.Execute(remediation.DetectionScript.CommandLine,
                    _workDir,
                    timeout, cancellationToken));

            // The time left for the fix script is the budget minus the detection run. With 5
            // minutes and a 2 minute detection, the fix gets 3.
            timeout -= res.DetectionResult.ExitTime - res.DetectionResult.StartTime; //будем считать, что ExitTime > StartTime всегда верно

            // execute if detection failed
            if (res.DetectionResult.ExitCode != 0 && !detectOnly && remediation.RemediationScript != null)
            {
                res.RemediationResult =
                    _mapper.Map<RunCommandResultDto>(await _command.Execute(
                        remediation.RemediationScript.CommandLine,
                        _workDir,
                        timeout, cancellationToken));
                //не стал обновлять timeout, дальнейшая обработака не предусмотрена
            }
        }
        catch (Exception ex)
        {
            //Этой ситуации быть не должно, т.к. вывод о результатах команд может только обернуть в сообщение об ошибке
            //CommandService ошибку сторонних библиотек и проброс не обработанных исключений.
            _logger.LogError(ex, "Applying of the remediation has failed");
        }

        // A result is recorded even when a run throws, so every item that was tried shows up in
        // the output.
        timer.Stop();
        _results.Add(res);
        return timer.Elapsed;
    }

    private class Mapping : Profile
    {
        public Mapping()
        {
            CreateMap<CommandResult, RunCommandResultDto>();
        }
    }
}
