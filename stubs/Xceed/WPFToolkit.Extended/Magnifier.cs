// Stand-in for the Extended WPF Toolkit's Magnifier and MagnifierManager (WPFToolkit.Extended), written from PrintPreviewWindow.xaml
// and PrintPreviewWindow: a round lens that follows the mouse over the element it is set on and shows that part of
// the element enlarged, while the magnifier is Visible.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Draws itself in OnRender as a FrameworkElement, whereas the toolkit's Magnifier is a
    /// templated Control.
    /// </summary>
    public class Magnifier : FrameworkElement
    {
        /// <summary>
        /// These are fixed constants in this stub, whereas the toolkit's Magnifier exposes Radius
        /// and ZoomFactor as settable properties.
        /// </summary>
        const double Radius = 100, ZoomFactor = 0.5;   // the lens shows a region half its size, so twice enlarged

        internal UIElement Target;
        internal Point Position;

        protected override Size MeasureOverride(Size availableSize) => new Size(2 * Radius, 2 * Radius);

        protected override void OnRender(DrawingContext dc)
        {
            if (Target == null) return;
            double w = 2 * Radius * ZoomFactor;
            var brush = new VisualBrush(Target) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(Position.X - w / 2, Position.Y - w / 2, w, w) };
            dc.DrawEllipse(brush, new Pen(Brushes.DimGray, 2), new Point(Radius, Radius), Radius, Radius);
        }

        internal void MoveTo(Point position)
        {
            Position = position;
            (VisualParent as UIElement)?.InvalidateArrange();
            InvalidateVisual();
        }
    }

    public static class MagnifierManager
    {
        public static readonly DependencyProperty MagnifierProperty = DependencyProperty.RegisterAttached(
            "Magnifier", typeof(Magnifier), typeof(MagnifierManager), new PropertyMetadata(null, OnMagnifierChanged));

        public static Magnifier GetMagnifier(UIElement element) => (Magnifier)element.GetValue(MagnifierProperty);

        public static void SetMagnifier(UIElement element, Magnifier value) => element.SetValue(MagnifierProperty, value);

        static void OnMagnifierChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (UIElement)d;
            if (e.NewValue is Magnifier magnifier)
            {
                magnifier.Target = target;
                target.MouseMove += OnMouseMove;
                target.MouseLeave += OnMouseLeave;
            }
        }

        static void OnMouseMove(object sender, MouseEventArgs e)
        {
            var target = (UIElement)sender;
            var magnifier = GetMagnifier(target);
            var layer = AdornerLayer.GetAdornerLayer(target);
            if (magnifier == null || layer == null) return;
            if (VisualTreeHelper.GetParent(magnifier) == null) layer.Add(new LensAdorner(target, magnifier));
            magnifier.MoveTo(e.GetPosition(target));
        }

        static void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var target = (UIElement)sender;
            var layer = AdornerLayer.GetAdornerLayer(target);
            foreach (var adorner in layer?.GetAdorners(target) ?? new Adorner[0])
                if (adorner is LensAdorner lens)
                {
                    layer.Remove(lens);
                    lens.Release();
                }
        }

        /// <summary>Holds the lens above the element, centred on the mouse.</summary>
        sealed class LensAdorner : Adorner
        {
            readonly Magnifier m_lens;

            public LensAdorner(UIElement target, Magnifier lens) : base(target)
            {
                m_lens = lens;
                IsHitTestVisible = false;
                AddVisualChild(lens);
            }

            public void Release() => RemoveVisualChild(m_lens);

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => m_lens;

            protected override Size MeasureOverride(Size constraint)
            {
                m_lens.Measure(constraint);
                return base.MeasureOverride(constraint);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                var size = m_lens.DesiredSize;
                m_lens.Arrange(new Rect(new Point(m_lens.Position.X - size.Width / 2, m_lens.Position.Y - size.Height / 2), size));
                return finalSize;
            }
        }
    }
}
