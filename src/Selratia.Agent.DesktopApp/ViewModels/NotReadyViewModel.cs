namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// The page shown while the agent cannot serve the user, with the reason.
/// </summary>
public class NotReadyViewModel(string text) : ViewModelBase
{
    public string Text { get; } = text;
}
