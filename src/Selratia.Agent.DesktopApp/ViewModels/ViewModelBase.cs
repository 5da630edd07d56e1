using ReactiveUI;

namespace Selratia.Agent.DesktopApp.ViewModels;

public class ViewModelBase : ReactiveObject
{
    /// <summary>
    /// The woven property setters call this.
    /// </summary>
    protected void OnPropertyChanged(string propertyName) => this.RaisePropertyChanged(propertyName);
}
