namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// Normal is the window state of an opened window, so it is the same as Opened.
/// </summary>
public enum MainWindowState
{
    Opened,
    Hidden,
    Minimized,
    Normal = Opened
}
