using ReactiveUI.Fody.Helpers;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// One application in the list; its state follows the agent's detection.
/// </summary>
public class AppPackageVM : ViewModelBase
{
    public int Id { get; init; }
    public string AppName { get; init; }
    public string AppVersion { get; init; }
    public string AppVendor { get; init; }

    [Reactive]
    public PackageDetectionStatus State { get; set; }

    public bool AllowInstall { get; init; }
    public bool AllowUninstall { get; init; }
}
