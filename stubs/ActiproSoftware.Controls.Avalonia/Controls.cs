// Stand-in for ActiproSoftware.Controls.Avalonia (not served by NuGet): the title bar, the resize grip
// and the focus adornment the views use, plain but working.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/avaloniaui", "ActiproSoftware.UI.Avalonia.Controls")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/avaloniaui", "ActiproSoftware.UI.Avalonia.Controls.Primitives")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/avaloniaui", "ActiproSoftware.UI.Avalonia.Themes")]

namespace ActiproSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// A bar at the top of the window: LeftContent, then the window's title. Dragging it moves the
    /// window.
    /// </summary>
    public class ChromedTitleBar : Border
    {
        public static readonly StyledProperty<object?> LeftContentProperty =
            AvaloniaProperty.Register<ChromedTitleBar, object?>(nameof(LeftContent));

        private readonly ContentControl _left = new() { VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _title = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0), Foreground = Brushes.White };

        public ChromedTitleBar()
        {
            MinHeight = 36;
            Padding = new Thickness(4, 0);
            Child = new DockPanel { Children = { _left, _title } };
            DockPanel.SetDock(_left, Dock.Left);
        }

        public object? LeftContent
        {
            get => GetValue(LeftContentProperty);
            set => SetValue(LeftContentProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == LeftContentProperty)
            {
                _left.Content = change.NewValue;
            }
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            if (e.Root is Window window)
            {
                _title.Text = window.Title;
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            if (!e.Handled && VisualRoot is Window window && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                window.BeginMoveDrag(e);
            }
        }
    }

    /// <summary>
    /// The dotted corner of a status bar; dragging it resizes the window.
    /// </summary>
    public class WindowResizeGrip : Control
    {
        public WindowResizeGrip()
        {
            Width = 14;
            Cursor = new Cursor(StandardCursorType.BottomRightCorner);
        }

        public override void Render(DrawingContext context)
        {
            for (var row = 0; row < 3; row++)
            {
                for (var column = 2 - row; column < 3; column++)
                {
                    context.DrawEllipse(Brushes.Gray, null, new Point(Bounds.Width - 3 - 4 * (2 - column), Bounds.Height - 3 - 4 * (2 - row)), 1, 1);
                }
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            (VisualRoot as Window)?.BeginResizeDrag(WindowEdge.SouthEast, e);
        }
    }
}

namespace ActiproSoftware.UI.Avalonia.Controls.Primitives
{
    /// <summary>
    /// The focus rectangle of a templated control; styles may hide it.
    /// </summary>
    public class FocusAdornment : Control
    {
    }
}
