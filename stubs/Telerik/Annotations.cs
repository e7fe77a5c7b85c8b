// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// A mark on the chart. The chart makes each one its visual child, so IsVisible follows the
    /// chart's.
    /// </summary>
    public abstract class CartesianChartAnnotation : FrameworkElement
    {
    }

    /// <summary>
    /// A line across the plot at Value on Axis.
    /// </summary>
    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public CartesianAxis Axis { get; set; }
        public object Value { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection DashArray { get; set; }
    }

    /// <summary>
    /// Content placed at the point (HorizontalValue, VerticalValue) of the two axes.
    /// </summary>
    public class CartesianCustomAnnotation : CartesianChartAnnotation
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
        public object HorizontalValue { get; set; }
        public object VerticalValue { get; set; }
        public object Content { get; set; }
    }
}
