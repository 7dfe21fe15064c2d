// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Charts), written from the client's callers. The chart draws
// itself with WPF shapes on a canvas: its titles, then the XY diagram with its axes (titles, labels by their
// TextPattern, value grid lines) and its series read from their data source through the argument and value members:
// a stacked bar series as bars stacked per argument, a spline series as a smooth line through its points with round
// markers, each point labelled by the series label's TextPattern. Arguments are placed in the order they come.
// Animations, models, label connectors and overlap modes are kept and not drawn. The print link draws the same chart
// at the size its print options give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Charts
{
    public enum ResolveOverlappingMode { None, Default, HideOverlapped, JustifyAroundPoint, JustifyAllAroundPoint }
    public enum PrintSizeMode { None, Zoom, Stretch, ProportionalZoom, StretchToPrintArea }

    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register("Diagram", typeof(Diagram), typeof(ChartControl),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is Diagram diagram) diagram.Chart = (ChartControl)d;
                ((ChartControl)d).Redraw();
            }));

        readonly PendingDraw redraw;
        Canvas canvas;

        public ChartControl()
        {
            redraw = new PendingDraw(Dispatcher, () => { if (canvas != null) Draw(canvas, RenderSize); });
            Template = new ControlTemplate(typeof(ChartControl)) { VisualTree = new FrameworkElementFactory(typeof(Canvas), "canvas") };
            Titles.CollectionChanged += (s, e) =>
            {
                foreach (Title title in e.NewItems ?? new Title[0]) title.Chart = this;
                Redraw();
            };
        }

        public Diagram Diagram { get => (Diagram)GetValue(DiagramProperty); set => SetValue(DiagramProperty, value); }
        public ObservableCollection<Title> Titles { get; } = new ObservableCollection<Title>();
        public ChartPrintOptions PrintOptions { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            canvas = (Canvas)GetTemplateChild("canvas");
            Redraw();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Redraw();
        }

        internal void Redraw() => redraw.Ask();

        // The chart as the print options lay it on the page: stretched to the print area, otherwise at its size on screen.
        internal UIElement PrintView(Size printArea)
        {
            // Only StretchToPrintArea is told apart here, so every other mode prints at the
            // on-screen size, while DevExpress keeps that size only for None and scales the chart
            // for its zoom and stretch modes.
            var size = PrintOptions?.SizeMode == PrintSizeMode.StretchToPrintArea ? printArea : RenderSize;
            var page = new Canvas { Width = size.Width, Height = size.Height };
            Draw(page, size);
            return page;
        }

        void Draw(Canvas target, Size size)
        {
            target.Children.Clear();
            target.Background = Brushes.White;
            double top = 6;
            foreach (var title in Titles)
            {
                var text = ChartText.Add(target, title.Content, 0, top, 16, FontWeights.Bold);
                Canvas.SetLeft(text, title.HorizontalAlignment == HorizontalAlignment.Left ? 6
                    : title.HorizontalAlignment == HorizontalAlignment.Right ? size.Width - text.DesiredSize.Width - 6
                    : (size.Width - text.DesiredSize.Width) / 2);
                top += text.DesiredSize.Height + 4;
            }
            if (Diagram is XYDiagram2D diagram && size.Height - top > 40 && size.Width > 80)
                diagram.Draw(target, new Rect(0, top, size.Width, size.Height - top));
        }
    }

    // Text on the chart's canvas, and the TextPattern placeholders {A}, {V}, {A:format} and {V:format}.
    static class ChartText
    {
        /// <summary>
        /// Only {A} and {V} are filled in here; other DevExpress placeholders, such as {S} for the
        /// series name, stay in the text as written.
        /// </summary>
        static readonly Regex Placeholder = new Regex(@"\{([AV])(?::([^}]*))?\}");

        internal static TextBlock Add(Canvas canvas, object content, double left, double top, double fontSize = 11, FontWeight? weight = null)
        {
            var text = new TextBlock { Text = Convert.ToString(content, CultureInfo.CurrentCulture), FontSize = fontSize, FontWeight = weight ?? FontWeights.Normal };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(text, left);
            Canvas.SetTop(text, top);
            canvas.Children.Add(text);
            return text;
        }

        // An empty pattern is the default one.
        internal static string Format(string pattern, string defaultPattern, object argument, double value) =>
            Placeholder.Replace(string.IsNullOrEmpty(pattern) ? defaultPattern : pattern, m => string.Format(CultureInfo.CurrentCulture,
                m.Groups[2].Success ? "{0:" + m.Groups[2].Value + "}" : "{0}", m.Groups[1].Value == "A" ? argument : value));
    }

    public class ChartPrintOptions { public PrintSizeMode SizeMode { get; set; } }

    public class Title : ContentControl
    {
        internal ChartControl Chart;
        protected override void OnContentChanged(object oldContent, object newContent) { base.OnContentChanged(oldContent, newContent); Chart?.Redraw(); }
    }

    public class AxisTitle : ContentControl
    {
        internal Axis2D Axis;
        protected override void OnContentChanged(object oldContent, object newContent) { base.OnContentChanged(oldContent, newContent); Axis?.Changed(); }
    }

    public class AxisLabel : FrameworkContentElement
    {
        string textPattern;
        internal Axis2D Axis;
        public string TextPattern { get => textPattern; set { textPattern = value; Axis?.Changed(); } }
    }

    public abstract class Axis2D : FrameworkContentElement
    {
        AxisTitle title;
        AxisLabel label;
        internal XYDiagram2D Diagram;

        public AxisTitle Title { get => title; set { title = value; if (value != null) value.Axis = this; Changed(); } }
        public AxisLabel Label { get => label; set { label = value; if (value != null) value.Axis = this; Changed(); } }
        public AxisLabel ActualLabel => Label ?? (Label = new AxisLabel());

        internal void Changed() => Diagram?.Changed();
        internal string TitleText => Convert.ToString(Title?.Content, CultureInfo.CurrentCulture);
    }
    public class AxisX2D : Axis2D { }
    public class AxisY2D : Axis2D { }

    [ContentProperty("Series")]
    public abstract class Diagram : FrameworkContentElement
    {
        internal ChartControl Chart;

        protected Diagram()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (Series series in e.NewItems ?? new Series[0]) series.Diagram = this;
                Changed();
            };
        }

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        internal void Changed() => Chart?.Redraw();
    }

    // Where the series draw: the plot area, the arguments in order and the value scale. Stacked bars of one argument
    // go up from the top of the positive values below them (down from the bottom of the negative ones).
    class XYPlot
    {
        internal Rect Area;
        internal List<object> Arguments;
        internal double Min, Max;
        internal readonly Dictionary<object, double> StackedUp = new Dictionary<object, double>(), StackedDown = new Dictionary<object, double>();

        internal double Slot => Area.Width / Math.Max(Arguments.Count, 1);
        internal double X(object argument) => Area.Left + (Arguments.IndexOf(argument) + 0.5) * Slot;
        internal double Y(double value) => Area.Bottom - (value - Min) / (Max - Min) * Area.Height;
    }

    public class XYDiagram2D : Diagram
    {
        static readonly Brush[] Palette = { new SolidColorBrush(Color.FromRgb(0x4F, 0x81, 0xBD)), new SolidColorBrush(Color.FromRgb(0xC0, 0x50, 0x4D)),
            new SolidColorBrush(Color.FromRgb(0x9B, 0xBB, 0x59)), new SolidColorBrush(Color.FromRgb(0x80, 0x64, 0xA2)) };
        AxisX2D axisX;
        AxisY2D axisY;

        public AxisX2D AxisX { get => axisX; set { axisX = value; if (value != null) value.Diagram = this; Changed(); } }
        public AxisY2D AxisY { get => axisY; set { axisY = value; if (value != null) value.Diagram = this; Changed(); } }
        public AxisX2D ActualAxisX => AxisX ?? (AxisX = new AxisX2D());
        public AxisY2D ActualAxisY => AxisY ?? (AxisY = new AxisY2D());

        // The axes, their titles and labels around the plot area, the value grid lines, then the series in it.
        internal void Draw(Canvas canvas, Rect area)
        {
            var points = Series.Select(s => s.Points().ToList()).ToList();
            var plot = new XYPlot { Arguments = points.SelectMany(p => p).Select(p => p.Argument).Distinct().ToList() };
            var values = new List<double> { 0 };
            for (int i = 0; i < Series.Count; i++)
            {
                if (!(Series[i] is BarStackedSeries2D)) values.AddRange(points[i].Select(p => p.Value));
            }
            var stacked = Series.Select((s, i) => s is BarStackedSeries2D ? points[i] : new List<(object Argument, double Value)>()).SelectMany(p => p).ToList();
            values.AddRange(stacked.GroupBy(p => p.Argument).SelectMany(g => new[] { g.Where(p => p.Value > 0).Sum(p => p.Value), g.Where(p => p.Value < 0).Sum(p => p.Value) }));

            // About five value steps of 1, 2 or 5 times a power of ten.
            double min = values.Min(), max = values.Max() > min ? values.Max() : min + 1;
            double power = Math.Pow(10, Math.Floor(Math.Log10((max - min) / 5))), rough = (max - min) / 5 / power;
            double step = (rough <= 1 ? 1 : rough <= 2 ? 2 : rough <= 5 ? 5 : 10) * power;
            plot.Min = Math.Floor(min / step) * step;
            plot.Max = Math.Ceiling(max / step) * step;

            var yLabels = new List<TextBlock>();
            for (double v = plot.Min; v <= plot.Max + step / 2; v += step)
            {
                var label = ChartText.Add(canvas, ChartText.Format(ActualAxisY.Label?.TextPattern, "{V}", null, v), 0, 0);
                label.Tag = v;
                yLabels.Add(label);
            }
            double left = area.Left + 8;
            if (!string.IsNullOrEmpty(ActualAxisY.TitleText))
            {
                var yTitle = ChartText.Add(canvas, ActualAxisY.TitleText, 0, 0, 12, FontWeights.Bold);
                yTitle.RenderTransform = new RotateTransform(-90);
                Canvas.SetLeft(yTitle, left);
                Canvas.SetTop(yTitle, area.Top + area.Height / 2 + yTitle.DesiredSize.Width / 2);
                left += yTitle.DesiredSize.Height + 4;
            }
            left += yLabels.Max(l => l.DesiredSize.Width) + 6;

            var xLabels = plot.Arguments.Select(a => ChartText.Add(canvas, ChartText.Format(ActualAxisX.Label?.TextPattern, "{A}", a, 0), 0, 0)).ToList();
            double labelHeight = xLabels.Concat(yLabels).Max(l => l.DesiredSize.Height);
            TextBlock xTitle = string.IsNullOrEmpty(ActualAxisX.TitleText) ? null : ChartText.Add(canvas, ActualAxisX.TitleText, 0, 0, 12, FontWeights.Bold);
            double bottom = area.Bottom - 6 - labelHeight - 4 - (xTitle == null ? 0 : xTitle.DesiredSize.Height + 4);
            plot.Area = new Rect(left, area.Top + labelHeight / 2 + 4, Math.Max(area.Right - 16 - left, 1), Math.Max(bottom - area.Top - labelHeight / 2 - 4, 1));

            foreach (var label in yLabels)
            {
                double y = plot.Y((double)label.Tag);
                Canvas.SetLeft(label, plot.Area.Left - 6 - label.DesiredSize.Width);
                Canvas.SetTop(label, y - label.DesiredSize.Height / 2);
                canvas.Children.Add(new Line { X1 = plot.Area.Left, X2 = plot.Area.Right, Y1 = y, Y2 = y, Stroke = Brushes.Gainsboro, StrokeThickness = 1 });
            }
            // Labels that would run into each other show every so many arguments.
            int every = (int)Math.Ceiling((xLabels.Select(l => l.DesiredSize.Width).DefaultIfEmpty(0).Max() + 6) / plot.Slot);
            for (int i = 0; i < xLabels.Count; i++)
            {
                xLabels[i].Visibility = i % Math.Max(every, 1) == 0 ? Visibility.Visible : Visibility.Collapsed;
                Canvas.SetLeft(xLabels[i], plot.X(plot.Arguments[i]) - xLabels[i].DesiredSize.Width / 2);
                Canvas.SetTop(xLabels[i], plot.Area.Bottom + 4);
            }
            if (xTitle != null)
            {
                Canvas.SetLeft(xTitle, plot.Area.Left + (plot.Area.Width - xTitle.DesiredSize.Width) / 2);
                Canvas.SetTop(xTitle, plot.Area.Bottom + 4 + labelHeight + 4);
            }
            canvas.Children.Add(new Line { X1 = plot.Area.Left, X2 = plot.Area.Left, Y1 = plot.Area.Top, Y2 = plot.Area.Bottom, Stroke = Brushes.Gray, StrokeThickness = 1 });
            canvas.Children.Add(new Line { X1 = plot.Area.Left, X2 = plot.Area.Right, Y1 = plot.Y(0), Y2 = plot.Y(0), Stroke = Brushes.Gray, StrokeThickness = 1 });

            for (int i = 0; i < Series.Count; i++) Series[i].Draw(canvas, plot, points[i], Palette[i % Palette.Length]);
        }
    }

    public class SeriesLabel : FrameworkContentElement
    {
        public string TextPattern { get; set; }
        public bool ConnectorVisible { get; set; }
        public int ConnectorThickness { get; set; }
        public int Indent { get; set; }
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; }
    }

    public abstract class SeriesPointAnimationBase { }
    public class Marker2DSlideFromLeftBottomCornerAnimation : SeriesPointAnimationBase { }
    public class Bar2DFadeInAnimation : SeriesPointAnimationBase { }
    public abstract class Marker2DModel { }
    public class CircleMarker2DModel : Marker2DModel { }
    public abstract class Bar2DModel { }
    public class TransparentBar2DModel : Bar2DModel { }

    public abstract class Series : FrameworkContentElement
    {
        object dataSource;
        string argumentDataMember, valueDataMember;
        internal Diagram Diagram;

        public object DataSource { get => dataSource; set { dataSource = value; Diagram?.Changed(); } }
        public string ArgumentDataMember { get => argumentDataMember; set { argumentDataMember = value; Diagram?.Changed(); } }
        public string ValueDataMember { get => valueDataMember; set { valueDataMember = value; Diagram?.Changed(); } }
        public SeriesLabel Label { get; set; }
        public bool LabelsVisibility { get; set; }
        public SeriesPointAnimationBase PointAnimation { get; set; }

        // The data source's rows (a table's rows, or a list's items) as points; a row whose value is empty or no number
        // gives none.
        internal IEnumerable<(object Argument, double Value)> Points()
        {
            var rows = DataSource is IListSource source ? source.GetList() : DataSource as IEnumerable;
            foreach (var row in rows ?? new object[0])
            {
                var properties = TypeDescriptor.GetProperties(row);
                object argument = string.IsNullOrEmpty(ArgumentDataMember) ? null : properties.Find(ArgumentDataMember, true)?.GetValue(row);
                object value = string.IsNullOrEmpty(ValueDataMember) ? null : properties.Find(ValueDataMember, true)?.GetValue(row);
                if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    yield return (argument is DBNull ? null : argument, number);
            }
        }

        internal abstract void Draw(Canvas canvas, XYPlot plot, List<(object Argument, double Value)> points, Brush brush);

        // The point's label, by the series label's TextPattern, centred on x with its bottom (or centre) at y.
        protected void DrawLabel(Canvas canvas, double x, double y, (object Argument, double Value) point, bool centred)
        {
            if (!LabelsVisibility) return;
            var text = ChartText.Add(canvas, ChartText.Format(Label?.TextPattern, "{V}", point.Argument, point.Value), 0, 0);
            Canvas.SetLeft(text, x - text.DesiredSize.Width / 2);
            Canvas.SetTop(text, centred ? y - text.DesiredSize.Height / 2 : y - text.DesiredSize.Height);
        }
    }

    public class SplineSeries2D : Series
    {
        public int MarkerSize { get; set; }
        public bool MarkerVisible { get; set; }
        /// <summary>
        /// LineTension starts at 0 here, which puts both control points on the segment's ends and
        /// so draws every segment straight, unlike DevExpress, where it starts at 0.8.
        /// </summary>
        public double LineTension { get; set; }
        public Marker2DModel MarkerModel { get; set; }

        // A cardinal spline through the points in their order (Bezier control points a sixth of the neighbours' span
        // times LineTension from each point), a marker on each point and its label above it.
        internal override void Draw(Canvas canvas, XYPlot plot, List<(object Argument, double Value)> points, Brush brush)
        {
            var at = points.Select(p => new Point(plot.X(p.Argument), plot.Y(p.Value))).ToList();
            if (at.Count > 1)
            {
                var curve = new PolyBezierSegment();
                for (int i = 0; i < at.Count - 1; i++)
                {
                    Point before = at[Math.Max(i - 1, 0)], from = at[i], to = at[i + 1], after = at[Math.Min(i + 2, at.Count - 1)];
                    curve.Points.Add(from + (to - before) * LineTension / 6);
                    curve.Points.Add(to - (after - from) * LineTension / 6);
                    curve.Points.Add(to);
                }
                var figure = new PathFigure { StartPoint = at[0] };
                figure.Segments.Add(curve);
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                canvas.Children.Add(new Path { Data = geometry, Stroke = brush, StrokeThickness = 2 });
            }
            for (int i = 0; i < at.Count; i++)
            {
                double size = MarkerVisible ? MarkerSize : 0;
                if (MarkerVisible)
                {
                    var marker = new Ellipse { Width = size, Height = size, Fill = brush, Stroke = Brushes.White, StrokeThickness = 1 };
                    Canvas.SetLeft(marker, at[i].X - size / 2);
                    Canvas.SetTop(marker, at[i].Y - size / 2);
                    canvas.Children.Add(marker);
                }
                DrawLabel(canvas, at[i].X, at[i].Y - size / 2 - 2, points[i], false);
            }
        }
    }

    public class BarStackedSeries2D : Series
    {
        public Bar2DModel Model { get; set; }

        // Each point a bar segment on top of what is stacked on its argument so far, its label in the segment's middle.
        internal override void Draw(Canvas canvas, XYPlot plot, List<(object Argument, double Value)> points, Brush brush)
        {
            foreach (var point in points)
            {
                var stack = point.Value >= 0 ? plot.StackedUp : plot.StackedDown;
                stack.TryGetValue(point.Argument ?? "", out double from);
                double to = from + point.Value;
                stack[point.Argument ?? ""] = to;
                double width = plot.Slot * 0.6, x = plot.X(point.Argument);
                var bar = new Rectangle { Width = width, Height = Math.Abs(plot.Y(from) - plot.Y(to)), Fill = brush, Stroke = Brushes.White, StrokeThickness = 0.5 };
                Canvas.SetLeft(bar, x - width / 2);
                Canvas.SetTop(bar, Math.Min(plot.Y(from), plot.Y(to)));
                canvas.Children.Add(bar);
                DrawLabel(canvas, x, (plot.Y(from) + plot.Y(to)) / 2, point, true);
            }
        }
    }
}
