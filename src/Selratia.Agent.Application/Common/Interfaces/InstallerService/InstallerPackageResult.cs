using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.Application.Common.Interfaces.InstallerService;
public abstract record InstallerPackageResult(int PackageId)
{
    /// <summary>
    /// Stays at the enum default until one of the setters below runs.
    /// </summary>
    public PackageDeploymentStatus Status { get; private set; }
    /// <summary>
    /// Only Fail counts as failure, so NotFound and AlreadyInstalled still report
    /// success.
    /// </summary>
    public bool IsSuccess => Status != PackageDeploymentStatus.Fail;
    public PackageType PackageType { get; set; }
    public string PackageName { get; set; } = default!;
    public string? Error { get; private set; }
    public CommandResult? CommandResult { get; private set; }
    public DateTimeOffset StartTime { get; private set; }
    public DateTimeOffset EndTime { get; private set; }

    public void NotFound()
    {
        Status = PackageDeploymentStatus.NotFound;
        End();
    }
    public void AlreadyInstalled()
    {
        Status = PackageDeploymentStatus.AlreadyInstalled;
        End();
    }

    public void Start()
    {
        StartTime = DateTimeOffset.UtcNow;
    }
    public void End()
    {
        EndTime = DateTimeOffset.UtcNow;
    }
    public void SetError(string error)
    {
        Status = PackageDeploymentStatus.Fail;
        Error = error;
        End();
    }

    public void SetCommandResult(CommandResult result, bool checkError = false)
    {
        // A nonzero exit code always means Fail; with checkError set, any text on standard error
        // also fails a run that exited 0.
        Status = 
            result.ExitCode != 0 || (checkError && result.StandardError.Length > 0)
            ? PackageDeploymentStatus.Fail
            : PackageDeploymentStatus.Success;
        // Unlike SetError, this leaves EndTime unchanged, so the caller must call End afterwards.
        CommandResult = result;
    }
}
