/*
 * Runs CommandService against the real shell to check exit codes, separate capture of output and
 * error, the working directory, argument splitting, file deletion, timeouts and exit-code
 * validation.
 */
using CliWrap.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Selratia.Agent.Infrastructure.Services;

namespace Selratia.Agent.Tests.Infrastructure;

public class CommandServiceTests
{
    private readonly CommandService _service = new(NullLogger<CommandService>.Instance);

    [Fact]
    public async Task Execute_RunsACommandLineInTheShell()
    {
        var folder = TestHost.NewFolder();

        // Printing the working directory checks that the folder argument sets it; exit code 3 and
        // the stderr line come back beside stdout, each with its trailing newline.
        var result = await _service.Execute("echo \"$(pwd)\"; echo oops >&2; exit 3", folder);

        Assert.Equal((3, folder + "\n", "oops\n"), (result.ExitCode, result.StandardOutput, result.StandardError));
    }

    [Fact]
    public async Task ExecuteAsync_RunsAFileWithArgumentsAndCanDeleteIt()
    {
        var script = Path.Combine(TestHost.NewFolder(), "run.sh");
        await File.WriteAllTextAsync(script, "#!/bin/sh\necho \"$1-$2\"\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        // The quoted b c must arrive as one argument for the script to print a-b c.
        var result = await _service.ExecuteAsync(script, "a \"b c\"", deleteFile: true);

        Assert.Equal((0, "a-b c\n"), (result.ExitCode, result.StandardOutput));
        Assert.False(File.Exists(script));
    }

    [Fact]
    public async Task TimeLimitKillsTheCommand()
    {
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _service.Execute("sleep 10", timeout: TimeSpan.FromMilliseconds(300)));
    }

    [Fact]
    public async Task ExecuteAsync_WithValidationRefusesANonZeroExitCode()
    {
        await Assert.ThrowsAsync<CommandExecutionException>(() => _service.ExecuteAsync("/bin/sh", "-c \"exit 4\"", resultValidation: true));
        // Without resultValidation the same exit code 4 is returned instead of thrown.
        Assert.Equal(4, (await _service.ExecuteAsync("/bin/sh", "-c \"exit 4\"")).ExitCode);
    }
}
