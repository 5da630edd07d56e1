/*
 * Code-behind for a user control that only loads its markup.
 */
using Avalonia.Controls;

namespace Selratia.Agent.DesktopApp.Views;

public partial class NotReadyView: UserControl
{
    public NotReadyView()
    {
        InitializeComponent();
    }
}
