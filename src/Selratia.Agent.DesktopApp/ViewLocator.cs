using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Selratia.Agent.DesktopApp.ViewModels;

namespace Selratia.Agent.DesktopApp;

/// <summary>
/// Shows a page view model with the view of the same name: ...ViewModels.XViewModel with ...Views.XView.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        var name = data!.GetType().FullName!.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
        var type = Type.GetType(name);
        return type is null ? new TextBlock { Text = $"Нет представления {name}" } : (Control)Activator.CreateInstance(type)!;
    }

    public bool Match(object? data) => data is ViewModelBase && data.GetType().Name.EndsWith("ViewModel");
}
