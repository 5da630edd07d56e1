using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.Common.Interfaces;

/// <summary>
/// ExitCode is nullable, so a result can carry output without any exit code.
/// </summary>
public record CommandResult(int? ExitCode, string Output, string ErrorOutput);

public interface ICommandService
{
	/// <summary>
	/// Runs a whole command line; a null timeout means no time limit is passed in.
	/// </summary>
	Task<CommandResult> Execute(string commandLine, string workingDirPath = null, TimeSpan? timeout = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Runs a target file with optional credentials; resultValidation asks the implementation to
	/// check the result.
	/// </summary>
	Task<CommandResult> ExecuteAsync(string targetFilePath, string arguments = null, ICredentials credentials = null,
		string workingDirPath = null, bool resultValidation = false, TimeSpan? timeout = null,
		CancellationToken cancellationToken = default);
}
