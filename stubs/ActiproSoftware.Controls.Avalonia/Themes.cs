// Stand-in for ActiproSoftware.Controls.Avalonia (not served by NuGet): the ThemeResource,
// ControlTheme and GlyphTemplate markup extensions, with a plain light look of their own.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace ActiproSoftware.UI.Avalonia.Themes
{
    public class ThemeResourceExtension(string resourceKey) : MarkupExtension
    {
        private static readonly Dictionary<string, object> Resources = new()
        {
            ["Container1BorderBrush"] = new SolidColorBrush(Color.Parse("#D0D0D0")),
            ["Container2BorderBrush"] = new SolidColorBrush(Color.Parse("#D0D0D0")),
            ["Container2BackgroundBrush"] = new SolidColorBrush(Color.Parse("#F3F3F3")),
            ["StatusBarBackgroundBrush"] = new SolidColorBrush(Color.Parse("#E8E8E8")),
            ["StatusBarBorderBrush"] = new SolidColorBrush(Color.Parse("#C8C8C8")),
            ["StatusBarForegroundBrush"] = new SolidColorBrush(Color.Parse("#303030")),
            ["StatusBarBorderThickness"] = new Thickness(0, 1, 0, 0),
            ["DefaultForegroundBrushTertiary"] = new SolidColorBrush(Color.Parse("#808080")),
        };

        public override object ProvideValue(IServiceProvider serviceProvider)
            => Resources.TryGetValue(resourceKey, out var value) ? value : AvaloniaProperty.UnsetValue;
    }

    /// <summary>
    /// The application's own theme of the control, a little plainer for the title bar's buttons.
    /// </summary>
    public class ControlThemeExtension(string resourceKey) : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var type = resourceKey == "ScrollViewerOverlay" ? typeof(ScrollViewer) : typeof(Button);
            Application.Current!.TryFindResource(type, out var basedOn);
            var theme = new ControlTheme(type) { BasedOn = basedOn as ControlTheme };
            if (type == typeof(Button))
            {
                theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent));
                // A title bar button shows its glyph template even when it has no content.
                theme.Setters.Add(new Setter(ContentControl.ContentProperty, string.Empty));
            }
            return theme;
        }
    }

    /// <summary>
    /// A template drawing the named glyph in white, as on a title bar; Menu16 is three bars.
    /// </summary>
    public class GlyphTemplateExtension(string glyph) : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
            => new FuncDataTemplate<object?>((_, _) => new PathIcon
            {
                Width = 16,
                Height = 16,
                Foreground = Brushes.White,
                Data = Geometry.Parse(glyph == "Menu16" ? "M1,3 H15 V5 H1 Z M1,7 H15 V9 H1 Z M1,11 H15 V13 H1 Z" : "M2,2 H14 V14 H2 Z")
            }, true);
    }
}
