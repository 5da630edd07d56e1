/*
 * Describes one menu entry by its title, icon and a view model type.
 */
namespace Selratia.Agent.DesktopApp.Models;

public class MenuItemInfo
{
    public string Title { get; init; }
    
    public string Icon { get; init; }
    
    public Type ViewModelType { get; init; }
}
