// Stand-in for DevExpress WPF v15.2 (DevExpress.Xpf.Charts), written from the client's callers. The chart keeps its
// titles, diagram, axes and series with their data settings; it draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.Charts
{
    public enum ResolveOverlappingMode { None, Default, HideOverlapped, JustifyAroundPoint, JustifyAllAroundPoint }
    public enum PrintSizeMode { None, Zoom, Stretch, ProportionalZoom, StretchToPrintArea }

    public class ChartControl : Control
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register("Diagram", typeof(Diagram), typeof(ChartControl));
        public Diagram Diagram { get => (Diagram)GetValue(DiagramProperty); set => SetValue(DiagramProperty, value); }
        public ObservableCollection<Title> Titles { get; } = new ObservableCollection<Title>();
        public ChartPrintOptions PrintOptions { get; set; }
    }

    public class ChartPrintOptions { public PrintSizeMode SizeMode { get; set; } }
    public class Title : ContentControl { }
    public class AxisTitle : ContentControl { }
    public class AxisLabel : FrameworkContentElement { public string TextPattern { get; set; } }

    public abstract class Axis2D : FrameworkContentElement
    {
        public AxisTitle Title { get; set; }
        public AxisLabel Label { get; set; }
        public AxisLabel ActualLabel => Label ?? (Label = new AxisLabel());
    }
    public class AxisX2D : Axis2D { }
    public class AxisY2D : Axis2D { }

    [ContentProperty("Series")]
    public abstract class Diagram : FrameworkContentElement
    {
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
    }

    public class XYDiagram2D : Diagram
    {
        public AxisX2D AxisX { get; set; }
        public AxisY2D AxisY { get; set; }
        public AxisX2D ActualAxisX => AxisX ?? (AxisX = new AxisX2D());
        public AxisY2D ActualAxisY => AxisY ?? (AxisY = new AxisY2D());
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
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
        public SeriesLabel Label { get; set; }
        public bool LabelsVisibility { get; set; }
        public SeriesPointAnimationBase PointAnimation { get; set; }
    }

    public class SplineSeries2D : Series
    {
        public int MarkerSize { get; set; }
        public bool MarkerVisible { get; set; }
        public double LineTension { get; set; }
        public Marker2DModel MarkerModel { get; set; }
    }

    public class BarStackedSeries2D : Series { public Bar2DModel Model { get; set; } }
}
