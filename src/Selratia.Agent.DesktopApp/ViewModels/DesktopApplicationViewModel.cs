using System.Reactive;
using ReactiveUI;

namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// The tray icon's commands: a click shows the window or brings it forward, the menu shows or hides
/// it and ends the app.
/// </summary>
public class DesktopApplicationViewModel : ApplicationViewModel
{
    public DesktopApplicationViewModel(bool hidden) : base(hidden)
    {
        TrayIconClickCommand = ReactiveCommand.Create(TrayIconClick);
        ShowHideCommand = ReactiveCommand.Create(ShowHide);
        ExitCommand = ReactiveCommand.Create(Exit);
    }

    public ReactiveCommand<Unit, Unit> TrayIconClickCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowHideCommand { get; }

    public ReactiveCommand<Unit, Unit> ExitCommand { get; }
}
