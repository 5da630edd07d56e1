/*
 * Runs the ordered actions of one OS deployment and reports each step and the final outcome back
 * to the OS deployment service. It fetches the actions and credential hosts, resolves each host's
 * credentials from the secrets service into a lookup by host Id, and initializes the installer.
 * Each action either runs a command through the command service or installs a package through the
 * installer. After every action that does not stop the run, a serialized log entry is sent with
 * InProgress status, then a final Completed or Failed report follows. Credential hosts are removed
 * from the deployment in every case.
 */
using Ardalis.GuardClauses;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using MediatR;
using Microsoft.Extensions.Logging;
using Credentials = Selratia.Agent.Application.Common.Interfaces.Credentials;
using Secrets.VaultService.Interfaces;
using Secrets.VaultService.Models;

namespace Selratia.Agent.Application.OsDeployments.Commands.ExecuteOsDeploymentActions;

public class ExecuteOsDeploymentActionsCommandHandler : IRequestHandler<ExecuteOsDeploymentActionsCommand, bool>
{
    private readonly ILogger<ExecuteOsDeploymentActionsCommandHandler> _logger;
    private readonly IOsDeploymentService _osDeploymentService;
    private readonly ICommandService _commandService;
    private readonly ISecretsValuesService _credentialsService;
    private readonly IInstallerService _installerService;
    private readonly ILogSerializer _logSerializer;

    public ExecuteOsDeploymentActionsCommandHandler(
        ILogger<ExecuteOsDeploymentActionsCommandHandler> logger,
        IOsDeploymentService osDeploymentService,
        ICommandService commandService,
        ISecretsValuesService credentialsService,
        IInstallerService installerService,
        ILogSerializer logSerializer)
    {
        _logger = Guard.Against.Null(logger);
        _osDeploymentService = Guard.Against.Null(osDeploymentService);
        _commandService = Guard.Against.Null(commandService);
        _credentialsService = Guard.Against.Null(credentialsService);
        _installerService = Guard.Against.Null(installerService);
        _logSerializer = Guard.Against.Null(logSerializer);
    }

    public async Task<bool> Handle(ExecuteOsDeploymentActionsCommand request, CancellationToken cancellationToken)
    {
        (IEnumerable<GetActionsResult.Action> actions, IEnumerable<GetActionsResult.CredentialsHost> credentialsHosts) =
            await _osDeploymentService.GetActions(request.OsDeploymentId, cancellationToken);

        // The try opens after GetActions, so the finally removes credential hosts even when
        // resolving secrets or running actions throws.
        try
        {
            var credentialsDict = new Dictionary<int, ICredentials>();
            foreach (GetActionsResult.CredentialsHost credentialsHost in credentialsHosts)
            {
                Secrets.VaultService.Models.Credentials credentials = await _credentialsService.GetCredentialsAsync(credentialsHost.AuthUri, credentialsHost.Key, credentialsHost.CredUri);
                // Add throws on a duplicate host Id, which ends the run before any action starts;
                // the finally still runs.
                credentialsDict.Add(credentialsHost.Id, new Credentials { Domain = credentials.Domain, UserName = credentials.UserName, Password = credentials.Password });
            }
            await _installerService.Initialize();
            bool isSuccess = true;
            // Declared outside the loop so that after a break it still holds the stopping action's
            // entry for the final Failed report.
            object? actionResult = null;
            // Actions run by ascending Order; OrderBy is stable, so actions with equal Order keep
            // the service's sequence.
            foreach (GetActionsResult.Action action in actions.OrderBy(a => a.Order))
            {
                // Reset for each action, so an action that is neither a command nor a package is
                // logged as null instead of repeating the previous entry.
                actionResult = null;
                try
                {
                    if (action is GetActionsResult.Command command)
                    {
                        ICredentials? credentials = null;
                        if (command.CredentialsId is not null)
                            credentials = credentialsDict[command.CredentialsId.Value];
                        try
                        {
                            CommandResult commandResult = await _commandService.ExecuteAsync(
                                command.TargetFilePath,
                                command.Arguments,
                                credentials,
                                deleteFile: false,
                                cancellationToken: cancellationToken);
                            actionResult = new
                            {
                                Type = "Command",
                                Name = command.Name,
                                TargetFilePath = command.TargetFilePath,
                                Arguments = command.Arguments,
                                commandResult.ExitCode,
                                commandResult.StandardError,
                                commandResult.StandardOutput,
                                commandResult.StartTime,
                                commandResult.ExitTime
                            };
                            // A non-zero exit stops the run only when ContinueOnNonZeroExitCode is
                            // false; for example, exit code 1 with the flag true moves on to the
                            // next action.
                            if (commandResult.ExitCode != 0 && command.ContinueOnNonZeroExitCode == false)
                            {
                                isSuccess = false;
                                // break skips the InProgress report below, so this action's entry
                                // is sent only in the final Failed report.
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            actionResult = new
                            {
                                Type = "Command",
                                Name = command.Name,
                                TargetFilePath = command.TargetFilePath,
                                Arguments = command.Arguments,
                                Exception = ex.ToString()
                            };
                            // Rethrown after the exception text is recorded, so the outer catch
                            // decides from the action's flag whether to stop.
                            throw;
                        }
                    }
                    else if (action is GetActionsResult.Package package)
                    {
                        InstallPackageResult r = await _installerService.InstallPackage(package.AppPackageId, cancellationToken);
                        actionResult = new
                        {
                            Type = "Package",
                            r.PackageType,
                            r.PackageId,
                            r.PackageName,
                            r.IsSuccess,
                            r.Status,
                            r.Error,
                            r.CommandResult,
                            r.Superseded,
                            r.Dependencies
                        };
                        if (!r.IsSuccess && !package.ContinueOnNonZeroExitCode)
                        {
                            isSuccess = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // An exception is handled like a non-zero exit. When continuing is allowed,
                    // the action's entry is still reported: the exception text for a command, or
                    // null if a package install threw.
                    if (action.ContinueOnNonZeroExitCode == false)
                    {
                        isSuccess = false;
                        break;
                    }
                }
                // Actions that failed but were allowed to continue are also reported here as
                // InProgress.
                await _osDeploymentService.HandleOsDeploymentResult(new HandleOsDeploymentResultParam(
                    request.OsDeploymentId,
                    DateTimeOffset.Now,
                    OsDeploymentStatus.InProgress,
                    _logSerializer.Serialize(actionResult)),
                    cancellationToken);
            }
            if (isSuccess)
            {
                // On success the final report has no log, because each action's entry has already
                // been sent.
                actionResult = null;
            }
            await _osDeploymentService.HandleOsDeploymentResult(new HandleOsDeploymentResultParam(
                request.OsDeploymentId,
                DateTimeOffset.Now,
                isSuccess ? OsDeploymentStatus.Completed : OsDeploymentStatus.Failed,
                _logSerializer.Serialize(actionResult)),
                    cancellationToken);
            return isSuccess;
        }
        finally
        {
            try
            {
                // Skipped when there are no hosts. A failure here is only logged, so it neither
                // changes the returned result nor replaces an exception already propagating.
                if (credentialsHosts.Any())
                    await _osDeploymentService.DeleteCredentialsHosts(request.OsDeploymentId, credentialsHosts.Select(c => c.Id).ToArray(), cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "При удалении доступов к секретам, связанным с развертыванием ОС, произошла ошибка.");
            }
        }
    }
}
