using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selratia.Agent.Application.Common.Interfaces;

public interface ICommandService
{
	/// <summary>
	/// Runs a whole command line; a null timeout means no time limit is passed in.
	/// </summary>
	Task<CommandResult> Execute(string commandLine, string workingDirPath = null, TimeSpan? timeout = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Runs a target file with optional credentials; resultValidation asks the implementation to
	/// check the result. runAsSudo runs it through sudo when the agent is not root; deleteFile
	/// removes the target file once it has run.
	/// </summary>
	Task<CommandResult> ExecuteAsync(string targetFilePath, string arguments = null, ICredentials credentials = null,
		string workingDirPath = null, bool resultValidation = false, TimeSpan? timeout = null,
		CancellationToken cancellationToken = default, bool runAsSudo = false, bool deleteFile = false);
}
