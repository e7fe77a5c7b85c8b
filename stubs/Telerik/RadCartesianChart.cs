// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A chart with a horizontal and a vertical axis. Zoom is how many times the plot is stretched
    /// along each axis (1 by 1 shows it whole); the pan offset, in pixels, is where the stretched
    /// plot's top-left corner lies; it is kept so that the view never leaves the plot.
    /// </summary>
    public class RadCartesianChart : FrameworkElement
    {
        private CartesianAxis horizontalAxis;
        private CartesianAxis verticalAxis;
        private Size zoom = new Size(1, 1);

        public RadCartesianChart()
        {
            Annotations = new ChartCollection<CartesianChartAnnotation>(AddVisualChild, RemoveVisualChild);
            Behaviors = new ChartCollection<ChartBehavior>(b => b.Attach(this), b => b.Detach());
            Series = new Collection<CartesianSeries>();
        }

        public event EventHandler<ChartZoomChangedEventArgs> ZoomChanged;
        public event EventHandler<ChartPanOffsetChangedEventArgs> PanOffsetChanged;

        public ChartCollection<CartesianChartAnnotation> Annotations { get; }
        public ChartCollection<ChartBehavior> Behaviors { get; }
        public Collection<CartesianSeries> Series { get; }

        public CartesianAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { horizontalAxis = Hold(horizontalAxis, value); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { verticalAxis = Hold(verticalAxis, value); }
        }

        public Size Zoom
        {
            get { return zoom; }
            set { SetView(value, PanOffset); }
        }

        internal Point PanOffset { get; private set; }

        /// <summary>
        /// Sets zoom and pan together, moving the pan back inside the plot, and raises
        /// ZoomChanged and PanOffsetChanged for what changed.
        /// </summary>
        internal void SetView(Size newZoom, Point newPan)
        {
            newPan = new Point(
                Math.Min(0, Math.Max(ActualWidth * (1 - newZoom.Width), newPan.X)),
                Math.Min(0, Math.Max(ActualHeight * (1 - newZoom.Height), newPan.Y)));
            bool zoomChanged = newZoom != zoom;
            bool panChanged = newPan != PanOffset;
            zoom = newZoom;
            PanOffset = newPan;
            if (zoomChanged && ZoomChanged != null)
            {
                ZoomChanged(this, new ChartZoomChangedEventArgs());
            }
            if (panChanged && PanOffsetChanged != null)
            {
                PanOffsetChanged(this, new ChartPanOffsetChangedEventArgs());
            }
        }

        /// <summary>
        /// The data at a point in this chart's pixels, or null before the chart has a size.
        /// </summary>
        public DataTuple ConvertPointToData(Point point)
        {
            if (HorizontalAxis == null || VerticalAxis == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return null;
            }
            return new DataTuple(HorizontalAxis.ValueAt(FractionAt(HorizontalAxis, point.X)),
                VerticalAxis.ValueAt(FractionAt(VerticalAxis, point.Y)));
        }

        public Point ConvertDataToPoint(DataTuple data)
        {
            return new Point(PixelAt(HorizontalAxis, HorizontalAxis.FractionOf(data.FirstValue)),
                PixelAt(VerticalAxis, VerticalAxis.FractionOf(data.SecondValue)));
        }

        /// <summary>
        /// Where a pixel position along an axis lies in that axis's actual range (0 at its
        /// minimum, 1 at its maximum). Vertical values grow upwards.
        /// </summary>
        internal double FractionAt(CartesianAxis axis, double pixel)
        {
            if (axis == HorizontalAxis)
            {
                return (pixel - PanOffset.X) / (ActualWidth * zoom.Width);
            }
            return 1 - (pixel - PanOffset.Y) / (ActualHeight * zoom.Height);
        }

        internal double PixelAt(CartesianAxis axis, double fraction)
        {
            if (axis == HorizontalAxis)
            {
                return PanOffset.X + fraction * ActualWidth * zoom.Width;
            }
            return PanOffset.Y + (1 - fraction) * ActualHeight * zoom.Height;
        }

        /// <summary>
        /// The least and greatest values that the series' items give along an axis: their
        /// CategoryBinding property for the horizontal axis, their ValueBinding one for the
        /// vertical. Null without data.
        /// </summary>
        internal IComparable[] DataExtremes(CartesianAxis axis)
        {
            IComparable[] all = null;
            foreach (CartesianSeries series in Series)
            {
                IComparable[] found = series.Extremes(axis == HorizontalAxis ? series.CategoryBinding : series.ValueBinding);
                if (found == null)
                {
                    continue;
                }
                if (all == null)
                {
                    all = (IComparable[])found.Clone();
                    continue;
                }
                if (found[0].CompareTo(all[0]) < 0)
                {
                    all[0] = found[0];
                }
                if (found[1].CompareTo(all[1]) > 0)
                {
                    all[1] = found[1];
                }
            }
            return all;
        }

        private CartesianAxis Hold(CartesianAxis old, CartesianAxis axis)
        {
            if (old != null)
            {
                old.Chart = null;
            }
            if (axis != null)
            {
                axis.Chart = this;
            }
            return axis;
        }

        // The annotations are visual children only so that their IsVisible follows the chart's.
        protected override int VisualChildrenCount
        {
            get { return Annotations.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Annotations[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (CartesianChartAnnotation annotation in Annotations)
            {
                annotation.Measure(availableSize);
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (CartesianChartAnnotation annotation in Annotations)
            {
                annotation.Arrange(new Rect(finalSize));
            }
            return finalSize;
        }

        // A smaller chart may leave the view past the plot's edge.
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            SetView(zoom, PanOffset);
        }

        /// <summary>
        /// Paints only a transparent fill, so that the mouse events reach the chart.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
