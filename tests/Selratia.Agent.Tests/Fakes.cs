/*
 * Two fakes stand in for the machine and the management server, so the Application's services run
 * in tests without a network or a package manager. FakeCommandService records every command line.
 * For install and remove lines it also updates a set of installed names that its detection reads
 * back, so an install followed by a detection sees the package. FakeServer answers from properties
 * the test fills in and keeps lists of what it was sent. Its Register method adds the one instance
 * under each of its interfaces, so every service resolved from a host shares its state.
 */
using Ardalis.Result;
using Microsoft.Extensions.DependencyInjection;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Selratia.Agent.Application.Common.Interfaces.AgentService;
using Selratia.Agent.Application.Common.Interfaces.DeploymentService;
using Selratia.Agent.Application.Common.Interfaces.InstallerService;
using Selratia.Agent.Application.Common.Interfaces.InventoryService;
using Selratia.Agent.Application.Common.Interfaces.MaintenanceWindowService;
using Selratia.Agent.Application.Common.Interfaces.OsDeploymentService;
using Selratia.Agent.Application.Common.Interfaces.PackageService;
using Selratia.Agent.Application.Common.Interfaces.PlatformService;
using Selratia.Agent.Domain.Contracts.ClientCommunication;
using Selratia.Agent.Domain.Entities.Packages;
using Selratia.Agent.Domain.Enums;
using Secrets.VaultService.Interfaces;

namespace Selratia.Agent.Tests;

/// <summary>
/// The computer: runs nothing, answers each command line with the exit code set for it (0
/// otherwise) after Duration and once Gate has completed, and records it. "install NAME=..." and
/// "remove NAME" change what is installed, unless the name is in Ignored; detection reads the installed names.
/// </summary>
public class FakeCommandService : ICommandService, IPackageDetectionService
{
    /// <summary>
    /// Keyed by the whole command line. A line with no entry exits with 0.
    /// </summary>
    public Dictionary<string, int> ExitCodes { get; } = new();
    public HashSet<string> Installed { get; } = new();
    /// <summary>
    /// Names whose install or remove lines succeed without changing Installed.
    /// </summary>
    public HashSet<string> Ignored { get; } = new();
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// Awaited after Duration, so a test can hold every command until it completes a task of its
    /// own.
    /// </summary>
    public Task Gate { get; set; } = Task.CompletedTask;
    /// <summary>
    /// Lines in the order they were started, each recorded before its delay.
    /// </summary>
    public List<string> Calls { get; } = new();

    public Task<CommandResult> Execute(string commandLine, string workingDirPath = null, TimeSpan? timeout = null,
        CancellationToken cancellationToken = default) => Run(commandLine);

    /// <summary>
    /// Path and arguments are joined with one space, so the recorded line reads like a command line
    /// given to Execute.
    /// </summary>
    public Task<CommandResult> ExecuteAsync(string targetFilePath, string arguments = null, ICredentials credentials = null,
        string workingDirPath = null, bool resultValidation = false, TimeSpan? timeout = null,
        CancellationToken cancellationToken = default, bool runAsSudo = false, bool deleteFile = false)
        => Run(string.IsNullOrEmpty(arguments) ? targetFilePath : $"{targetFilePath} {arguments}");

    /// <summary>
    /// Only repository detection methods are expected here; the name is looked up in Installed, and
    /// any other kind fails the cast.
    /// </summary>
    public Task<PackageDetectionStatus> Detect(DetectionMethod detectionMethod)
        => Task.FromResult(Installed.Contains(((DetectionMethodRepository)detectionMethod).Name)
            ? PackageDetectionStatus.Installed : PackageDetectionStatus.NotInstalled);

    private async Task<CommandResult> Run(string line)
    {
        Calls.Add(line);
        // Splitting at spaces and '=' turns "install pkg1=1.0" into install, pkg1, 1.0, and
        // "remove pkg1" into remove, pkg1. In both cases the second word is the name.
        var words = line.Split(' ', '=');
        // A line with a nonzero exit code leaves Installed unchanged, and a one-word line such as
        // "update" never changes it.
        if (words.Length > 1 && !Ignored.Contains(words[1]) && ExitCodes.GetValueOrDefault(line) == 0)
        {
            // The change is made before the delay, so a detection that runs while the command is
            // still held already sees it.
            _ = words[0] switch { "install" => Installed.Add(words[1]), "remove" => Installed.Remove(words[1]), _ => false };
        }
        var start = DateTimeOffset.UtcNow;
        await Task.Delay(Duration);
        await Gate;
        // Returns the exit code set for the line, "out of" plus the line as standard output, and
        // an empty standard error.
        return new CommandResult(ExitCodes.GetValueOrDefault(line), $"out of {line}", "", start, DateTimeOffset.UtcNow);
    }
}

/// <summary>
/// The management server as the Application sees it through Infrastructure's interfaces, answering
/// from what the test sets and recording what it is sent.
/// </summary>
public class FakeServer : IAgentService, IDeploymentService, IPackageService, IPlatformService, IInventoryService,
    IMaintenanceWindowService, IOsDeploymentService, ISecretsValuesService, IDownloader, IClientService
{
    /// <summary>
    /// Sent as the last value of every RegisterReply.
    /// </summary>
    public bool AcceptAtOnce { get; set; } = true;
    /// <summary>
    /// The number of Reregister calls that answer false before one answers true.
    /// </summary>
    public int PollsBeforeAccept { get; set; }
    /// <summary>
    /// Register, Reregister, SendInventory and Download calls, in the order they arrive.
    /// </summary>
    public List<string> Calls { get; } = new();
    public List<ConfigurationStatus> ConfigurationStatuses { get; } = new();
    public GetDeploymentsResult Deployments { get; set; } = new() { Deployments = [] };
    public List<(int DeploymentId, bool Uninstall, InstallerPackageResult Result)> DeploymentResults { get; } = new();
    public Dictionary<int, GetInstallationInfoResult> InstallationInfo { get; } = new();
    public List<GetMaintenanceWindowsResult.MaintenanceWindow> MaintenanceWindows { get; } = new();
    public GetActionsResult Actions { get; set; } = new();
    public List<HandleOsDeploymentResultParam> OsDeploymentResults { get; } = new();
    public List<int> DeletedCredentialsHosts { get; } = new();
    public bool VaultFails { get; set; }
    public bool InventoryFails { get; set; }
    public bool RegistrationFails { get; set; }
    public List<AgentDeploymentStatus> AgentDeploymentStatuses { get; } = new();
    /// <summary>
    /// Download contents keyed by source URL.
    /// </summary>
    public Dictionary<string, byte[]> Files { get; } = new();
    public List<PackageDetectionStatusChangeMessage> ClientMessages { get; } = new();

    public IServiceCollection Register(IServiceCollection services) => services
        .AddSingleton<IAgentService>(this).AddSingleton<IDeploymentService>(this).AddSingleton<IPackageService>(this)
        .AddSingleton<IPlatformService>(this).AddSingleton<IInventoryService>(this).AddSingleton<IMaintenanceWindowService>(this)
        .AddSingleton<IOsDeploymentService>(this).AddSingleton<ISecretsValuesService>(this)
        .AddSingleton<IDownloader>(this).AddSingleton<IClientService>(this);

    /// <summary>
    /// A package "pkgN" of the repository, detected by its name.
    /// </summary>
    public void AddPackage(int id, PackageType type = PackageType.Application,
        GetInstallationInfoResult.Dependency[]? dependencies = null, GetInstallationInfoResult.Dependency[]? superseded = null)
        => InstallationInfo[id] = new GetInstallationInfoResult(type, $"pkg{id}",
            DetectionMethodFactory.Create(Detection($"pkg{id}")),
            $$"""{"packageNameInRepo":"pkg{{id}}","packageVersionInRepo":"1.0"}""", 1, false)
        {
            // Null lists become empty arrays. The package's name and its Salt detection both use
            // pkgN, so FakeCommandService's Detect reports the package installed once an install
            // line names pkgN.
            Dependencies = dependencies ?? [],
            Superseded = superseded ?? []
        };

    /// <summary>
    /// The "Salt" discriminator yields a DetectionMethodRepository, which is the kind
    /// FakeCommandService.Detect reads.
    /// </summary>
    public static string Detection(string name) => $$"""{"detectionMethod":"Salt","saltName":"{{name}}","saltVersion":"1.0"}""";

    public Task<RegisterReply> Register(RegisterParams registerParams, CancellationToken cancellationToken = default)
    {
        Calls.Add($"Register {registerParams.Name}");
        // With RegistrationFails set, the exception is thrown by the call itself rather than
        // returned in a faulted task; an awaiting caller sees it either way.
        return RegistrationFails ? throw new InvalidOperationException("refused") : Task.FromResult(new RegisterReply(42, "secret", AcceptAtOnce));
    }

    public Task<bool> Reregister(RegisterParams registerParams, CancellationToken cancellationToken = default)
    {
        Calls.Add("Reregister");
        // The decrement comes after the comparison. With PollsBeforeAccept at 2 the calls answer
        // false, false, then true, and every later call stays true as the count keeps falling.
        return Task.FromResult(PollsBeforeAccept-- <= 0);
    }

    public Task SendAgentDeploymentResult(AgentDeploymentResult agentDeploymentResult, CancellationToken cancellationToken = default)
    {
        AgentDeploymentStatuses.Add(agentDeploymentResult.Status);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the status is kept; the description is dropped.
    /// </summary>
    public Task UpdateConfigurationStatus(ConfigurationStatus configurationStatus, string configurationDesc, CancellationToken cancellationToken = default)
    {
        ConfigurationStatuses.Add(configurationStatus);
        return Task.CompletedTask;
    }

    public Task<string> GetDpBaseUrl(CancellationToken cancellationToken = default) => Task.FromResult("http://127.0.0.1:1");

    /// <summary>
    /// Every call returns an Ardalis Error result rather than throwing.
    /// </summary>
    public Task<Result<SourceList>> GetSourceList(CancellationToken cancellationToken = default)
        => Task.FromResult(Result<SourceList>.Error("no source list"));

    public Task<GpgKey> GetGpgKey(CancellationToken cancellationToken = default)
        => Task.FromResult(new GpgKey("KEY", "Selratia", "ABCD", "repo@selratia"));

    public Task<RemoteControlConfig> GetRemoteControlConfig(CancellationToken cancellationToken = default)
        => Task.FromResult(new RemoteControlConfig("https://rc", "group"));

    /// <summary>
    /// Returns the very object the test set.
    /// </summary>
    public Task<GetDeploymentsResult> GetDeployments(CancellationToken cancellationToken = default) => Task.FromResult(Deployments);

    public Task SendResult(int deploymentId, bool uninstall, InstallerPackageResult result, CancellationToken cancellationToken = default)
    {
        DeploymentResults.Add((deploymentId, uninstall, result));
        return Task.CompletedTask;
    }

    /// <summary>
    /// An unknown id gives a NotFound result.
    /// </summary>
    public Task<Result<GetInstallationInfoResult>> GetInstallationInfo(int packageId, CancellationToken cancellationToken = default)
        => Task.FromResult(InstallationInfo.TryGetValue(packageId, out var info)
            ? Result.Success(info) : Result<GetInstallationInfoResult>.NotFound($"package {packageId}"));

    public Task<Result<GetUninstallationInfoResult<TUninstallCommand>>> GetUninstallationInfo<TUninstallCommand>(int packageId, CancellationToken cancellationToken = default)
        where TUninstallCommand : UninstallCommand
    {
        // Unlike GetInstallationInfo, an id with no entry throws KeyNotFoundException here.
        var info = InstallationInfo[packageId];
        // The cast through object succeeds only when TUninstallCommand is LinuxUninstallCommand or
        // one of its base types; otherwise it throws InvalidCastException.
        var command = (TUninstallCommand)(object)new LinuxUninstallCommand { RepoPackageName = $"pkg{packageId}", RepoPackageVersion = "1.0" };
        return Task.FromResult(Result.Success(new GetUninstallationInfoResult<TUninstallCommand>(info.Name, info.DetectionMethod, command, 1)));
    }

    /// <summary>
    /// FakeCommandService.Run splits lines built from these templates at spaces and '=' and reads
    /// the second word as the package name.
    /// </summary>
    public Task<GetCommandsResult> GetCommands(PlatformType platformType, CancellationToken cancellationToken = default)
        => Task.FromResult(new GetCommandsResult("install {{PackageName}}={{PackageVersion}}", "remove {{PackageName}}", "update"));

    /// <summary>
    /// Only a date earlier than the stamp GetInventoryScript puts on its script counts as older, so
    /// a script carrying that stamp is reported as current.
    /// </summary>
    public Task<bool> HasNewerInventoryScript(PlatformType platformType, DateTime modifiedDate, CancellationToken cancellationToken = default)
        => Task.FromResult(modifiedDate < new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc));

    /// <summary>
    /// With InventoryFails set, the call throws at once. Otherwise the script body is the UTF-8
    /// bytes of an echo command.
    /// </summary>
    public Task<GetInventoryScriptResult> GetInventoryScript(PlatformType platformType, CancellationToken cancellationToken = default)
        => InventoryFails ? throw new InvalidOperationException("no script") : Task.FromResult(new GetInventoryScriptResult(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "echo inventory"u8.ToArray()));

    public Task SendInventory(int scenarioId, string data, CancellationToken cancellationToken = default)
    {
        Calls.Add($"SendInventory {data}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// The list is copied to a new array on each call, so windows added later show up on the next
    /// call.
    /// </summary>
    public Task<GetMaintenanceWindowsResult> GetMaintenanceWindows(CancellationToken cancellationToken = default)
        => Task.FromResult(new GetMaintenanceWindowsResult { MaintenanceWindows = MaintenanceWindows.ToArray() });

    public Task<GetActionsResult> GetActions(int osDeploymentId, CancellationToken cancellationToken = default) => Task.FromResult(Actions);

    /// <summary>
    /// Only the credential ids are recorded; the deployment id is ignored.
    /// </summary>
    public Task DeleteCredentialsHosts(int osDeploymentId, IEnumerable<int> credentialsIds, CancellationToken cancellationToken = default)
    {
        DeletedCredentialsHosts.AddRange(credentialsIds);
        return Task.CompletedTask;
    }

    public Task HandleOsDeploymentResult(HandleOsDeploymentResultParam osDeploymentResult, CancellationToken cancellationToken = default)
    {
        OsDeploymentResults.Add(osDeploymentResult);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The user name echoes the requested key, so a test can tell which key was asked for. With
    /// VaultFails set, the call throws an HttpRequestException instead.
    /// </summary>
    public Task<Secrets.VaultService.Models.Credentials> GetCredentialsAsync(string authUri, string key, string credUri)
        => VaultFails ? throw new HttpRequestException("vault is down")
            : Task.FromResult(new Secrets.VaultService.Models.Credentials { UserName = key, Password = "p" });

    /// <summary>
    /// Messages for the desktop client are kept in ClientMessages rather than sent anywhere.
    /// </summary>
    public void SendPackageDetectionStatusChangeMessage(PackageDetectionStatusChangeMessage message) => ClientMessages.Add(message);

    public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

    /// <summary>
    /// The URL is recorded even when Files has no entry for it, in which case the call then throws.
    /// Otherwise DownloadStarted reports the file's length before the bytes are written to
    /// destFileName on disk. The retry policy is not used.
    /// </summary>
    public async Task Download(string sourceUrl, string destFileName, RetryPolicy retryPolicy, CancellationToken cancellationToken = default)
    {
        Calls.Add($"Download {sourceUrl}");
        var data = Files.TryGetValue(sourceUrl, out var bytes) ? bytes : throw new HttpRequestException($"404 {sourceUrl}");
        DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(destFileName, data.Length));
        await File.WriteAllBytesAsync(destFileName, data, cancellationToken);
    }
}
