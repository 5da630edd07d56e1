// Stand-in for AvaloniaProgressRing (not served by NuGet): a ring that spins while IsActive.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace AvaloniaProgressRing
{
    public class ProgressRing : Control
    {
        public static readonly StyledProperty<bool> IsActiveProperty =
            AvaloniaProperty.Register<ProgressRing, bool>(nameof(IsActive), true);

        public static readonly StyledProperty<IBrush?> ForegroundProperty =
            AvaloniaProperty.Register<ProgressRing, IBrush?>(nameof(Foreground), Brushes.Gray);

        private readonly DispatcherTimer _timer;
        private double _angle;

        static ProgressRing()
        {
            AffectsRender<ProgressRing>(IsActiveProperty, ForegroundProperty);
        }

        public ProgressRing()
        {
            IsHitTestVisible = false;
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(40), DispatcherPriority.Render, (_, _) =>
            {
                _angle = (_angle + 12) % 360;
                InvalidateVisual();
            });
        }

        public bool IsActive
        {
            get => GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public IBrush? Foreground
        {
            get => GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            _timer.Start();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            _timer.Stop();
            base.OnDetachedFromVisualTree(e);
        }

        public override void Render(DrawingContext context)
        {
            if (!IsActive)
            {
                return;
            }
            var size = Math.Min(Bounds.Width, Bounds.Height);
            var thickness = Math.Max(2, size / 10);
            var radius = (size - thickness) / 2;
            var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
            Point At(double degrees) => new(center.X + radius * Math.Cos(degrees * Math.PI / 180),
                center.Y + radius * Math.Sin(degrees * Math.PI / 180));
            var arc = new StreamGeometry();
            using (var geometry = arc.Open())
            {
                geometry.BeginFigure(At(_angle), false);
                geometry.ArcTo(At(_angle + 270), new Size(radius, radius), 0, true, SweepDirection.Clockwise);
                geometry.EndFigure(false);
            }
            context.DrawGeometry(null, new Pen(Foreground, thickness, lineCap: PenLineCap.Round), arc);
        }
    }
}
