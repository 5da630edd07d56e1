// Stand-in for Projektanker.Icons.Avalonia (not served by NuGet): Icon and Attached.Icon draw simple
// glyphs of their own for the icon names the views use; an unknown name draws a circle.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Reactive;
using Shapes = Avalonia.Controls.Shapes;

[assembly: XmlnsDefinition("https://github.com/projektanker/icons.avalonia", "Projektanker.Icons.Avalonia")]

namespace Projektanker.Icons.Avalonia
{
    public class Icon : Viewbox
    {
        private static readonly Dictionary<string, string> Glyphs = new()
        {
            ["mdi-table-refresh"] = "M12,4 A8,8 0 1 1 4.6,9 L6.4,9.8 A6,6 0 1 0 12,6 Z M12,1 L12,9 L17,5 Z",
            ["mdi-table-plus"] = "M10,3 H14 V10 H21 V14 H14 V21 H10 V14 H3 V10 H10 Z",
            ["mdi-table-remove"] = "M5,8 L8,5 L12,9 L16,5 L19,8 L15,12 L19,16 L16,19 L12,15 L8,19 L5,16 L9,12 Z",
            ["mdi-play"] = "M7,4 L20,12 L7,20 Z",
            ["mdi-apps"] = "M3,3 H9 V9 H3 Z M15,3 H21 V9 H15 Z M3,15 H9 V21 H3 Z M15,15 H21 V21 H15 Z",
            ["mdi-script-text"] = "M5,2 H15 L19,6 V22 H5 Z M8,9 H16 V11 H8 Z M8,13 H16 V15 H8 Z M8,17 H13 V19 H8 Z",
        };

        public static readonly StyledProperty<string?> ValueProperty =
            AvaloniaProperty.Register<Icon, string?>(nameof(Value));

        public static readonly StyledProperty<double> FontSizeProperty = TextElement.FontSizeProperty.AddOwner<Icon>();

        public static readonly StyledProperty<IBrush?> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<Icon>();

        private readonly Shapes.Path _path = new() { Width = 24, Height = 24 };

        public Icon()
        {
            Child = _path;
            Update();
        }

        public string? Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double FontSize
        {
            get => GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ValueProperty || change.Property == ForegroundProperty || change.Property == FontSizeProperty)
            {
                Update();
            }
        }

        private void Update()
        {
            _path.Data = Geometry.Parse(Value is not null && Glyphs.TryGetValue(Value, out var glyph)
                ? glyph
                : "M4,12 A8,8 0 1 1 20,12 A8,8 0 1 1 4,12 Z");
            _path.Fill = GetValue(ForegroundProperty);
            Width = Height = FontSize;
        }
    }

    /// <summary>
    /// Attached.Icon="name" puts that icon into a button or other content control.
    /// </summary>
    public class Attached
    {
        public static readonly AttachedProperty<string?> IconProperty =
            AvaloniaProperty.RegisterAttached<Attached, ContentControl, string?>("Icon");

        static Attached()
        {
            IconProperty.Changed.Subscribe(new AnonymousObserver<AvaloniaPropertyChangedEventArgs<string?>>(e =>
            {
                if (e.Sender is ContentControl control)
                {
                    control.Content = new Icon { Value = e.NewValue.GetValueOrDefault() };
                }
            }));
        }

        public static void SetIcon(ContentControl control, string? value) => control.SetValue(IconProperty, value);
    }
}
