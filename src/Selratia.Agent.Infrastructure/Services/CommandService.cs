/*
 * Runs external processes through CliWrap and returns the exit code, buffered UTF-8 output and
 * error text, and start and exit times as a CommandResult. Execute hands a whole command line to
 * the platform shell. ExecuteAsync starts a file directly, optionally with credentials or through
 * sudo, and can delete that file afterwards. Both end in Run, which applies the working directory,
 * timeout and exit-code validation.
 */
using System.Text;
using Ardalis.GuardClauses;
using CliWrap;
using CliWrap.Buffered;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;
using CommandResult = Selratia.Agent.Application.Common.CommandResult;

namespace Selratia.Agent.Infrastructure.Services;

/// <summary>
/// Runs commands through CliWrap and hands back their whole output. A non-zero exit code is a
/// result, not an exception, unless resultValidation asks for it; a time limit that runs out kills
/// the process and throws OperationCanceledException.
/// </summary>
public class CommandService : ICommandService
{
    private readonly ILogger<CommandService> _logger;

    public CommandService(ILogger<CommandService> logger)
    {
        _logger = Guard.Against.Null(logger);
    }

    public Task<CommandResult> Execute(string commandLine, string workingDirPath = null, TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        // cmd.exe receives the line as one string after /c, while /bin/sh gets it as the single
        // argument of -c, so in both cases the shell splits it; Execute never turns on exit-code
        // validation.
        var command = OperatingSystem.IsWindows()
            ? Cli.Wrap("cmd.exe").WithArguments($"/c {commandLine}")
            : Cli.Wrap("/bin/sh").WithArguments(["-c", commandLine]);
        return Run(command, workingDirPath, false, timeout, cancellationToken);
    }

    public async Task<CommandResult> ExecuteAsync(string targetFilePath, string arguments = null, ICredentials credentials = null,
        string workingDirPath = null, bool resultValidation = false, TimeSpan? timeout = null,
        CancellationToken cancellationToken = default, bool runAsSudo = false, bool deleteFile = false)
    {
        // sudo is used only when requested, off Windows and when not already root; -n makes sudo
        // fail instead of waiting for a password.
        var command = runAsSudo && !OperatingSystem.IsWindows() && Environment.UserName != "root"
            ? Cli.Wrap("sudo").WithArguments($"-n \"{targetFilePath}\" {arguments}")
            : Cli.Wrap(targetFilePath).WithArguments(arguments ?? string.Empty);
        if (credentials is not null)
        {
            command = command.WithCredentials(c => c
                .SetDomain(credentials.Domain)
                .SetUserName(credentials.UserName)
                .SetPassword(credentials.Password));
        }
        try
        {
            return await Run(command, workingDirPath, resultValidation, timeout, cancellationToken);
        }
        finally
        {
            // Runs even when Run throws or is cancelled, so the file is removed whatever the
            // outcome.
            if (deleteFile && File.Exists(targetFilePath))
            {
                File.Delete(targetFilePath);
            }
        }
    }

    private async Task<CommandResult> Run(Command command, string workingDirPath, bool resultValidation, TimeSpan? timeout,
        CancellationToken cancellationToken)
    {
        // Linked so that either the caller's token or the timeout cancels the run; disposing it
        // afterwards releases the timer.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        if (timeout is not null)
        {
            cts.CancelAfter(timeout.Value);
        }
        if (workingDirPath is not null)
        {
            command = command.WithWorkingDirectory(workingDirPath);
        }
        _logger.LogDebug("Выполнение команды: {Command}.", command);
        var result = await command
            .WithValidation(resultValidation ? CommandResultValidation.ZeroExitCode : CommandResultValidation.None)
            .ExecuteBufferedAsync(Encoding.UTF8, cts.Token);
        return new CommandResult(result.ExitCode, result.StandardOutput, result.StandardError, result.StartTime, result.ExitTime);
    }
}
