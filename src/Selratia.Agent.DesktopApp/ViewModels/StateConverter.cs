using System.Globalization;
using Avalonia.Data.Converters;
using Selratia.Agent.Domain.Enums;

namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// What the user may do with an application in a given state.
/// </summary>
public enum PackageActions
{
    Install,
    Uninstall,
    Both
}

/// <summary>
/// True when the state offers the actions named by the parameter: an installed application may be
/// removed, one that is not may be installed, and one whose state is unknown or failed either.
/// </summary>
public class StateConverter : IValueConverter
{
    public static readonly StateConverter Instance = new();

    public static PackageActions ActionsFor(PackageDetectionStatus? state) => state switch
    {
        PackageDetectionStatus.Installed => PackageActions.Uninstall,
        PackageDetectionStatus.NotInstalled => PackageActions.Install,
        _ => PackageActions.Both
    };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => ActionsFor(value as PackageDetectionStatus?) == (PackageActions)parameter!;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
