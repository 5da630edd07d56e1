namespace Selratia.Agent.DesktopApp.ViewModels;

/// <summary>
/// One script in the list.
/// </summary>
public class ScriptPackageVM : ViewModelBase
{
    public int Id { get; init; }
    public string Name { get; init; }
    public string Comment { get; init; }
}
