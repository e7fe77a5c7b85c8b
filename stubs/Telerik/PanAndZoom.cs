// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.ChartView
{
    [Flags]
    public enum ChartPanZoomMode
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical
    }

    public class ChartZoomChangedEventArgs : EventArgs
    {
    }

    public class ChartPanOffsetChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Something that works a chart from the mouse while it is in the chart's Behaviors.
    /// </summary>
    public abstract class ChartBehavior
    {
        internal abstract void Attach(RadCartesianChart chart);
        internal abstract void Detach();
    }

    /// <summary>
    /// The mouse wheel zooms about the pointer along the axes ZoomMode names; a left-button drag
    /// pans along those PanMode names. It hears only mouse events that no one has handled, so a
    /// handler that marks one handled keeps it from acting.
    /// </summary>
    public class ChartPanAndZoomBehavior : ChartBehavior
    {
        private const double ZoomStep = 1.2;   // per wheel notch
        private RadCartesianChart chart;
        private Point? dragFrom;

        public ChartPanZoomMode ZoomMode { get; set; }
        public ChartPanZoomMode PanMode { get; set; }

        internal override void Attach(RadCartesianChart chart)
        {
            this.chart = chart;
            chart.MouseWheel += Chart_MouseWheel;
            chart.MouseDown += Chart_MouseDown;
            chart.MouseMove += Chart_MouseMove;
            chart.MouseUp += Chart_MouseUp;
        }

        internal override void Detach()
        {
            chart.MouseWheel -= Chart_MouseWheel;
            chart.MouseDown -= Chart_MouseDown;
            chart.MouseMove -= Chart_MouseMove;
            chart.MouseUp -= Chart_MouseUp;
            chart = null;
        }

        private void Chart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ZoomMode == ChartPanZoomMode.None)
            {
                return;
            }
            double factor = Math.Pow(ZoomStep, e.Delta / (double)Mouse.MouseWheelDeltaForOneLine);
            Point at = e.GetPosition(chart);
            Size zoom = chart.Zoom;
            Point pan = chart.PanOffset;
            Size newZoom = new Size(
                ZoomMode.HasFlag(ChartPanZoomMode.Horizontal) ? Math.Max(1, zoom.Width * factor) : zoom.Width,
                ZoomMode.HasFlag(ChartPanZoomMode.Vertical) ? Math.Max(1, zoom.Height * factor) : zoom.Height);
            // The data under the pointer stays under it.
            chart.SetView(newZoom, new Point(
                at.X - (at.X - pan.X) * newZoom.Width / zoom.Width,
                at.Y - (at.Y - pan.Y) * newZoom.Height / zoom.Height));
        }

        private void Chart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && PanMode != ChartPanZoomMode.None)
            {
                dragFrom = e.GetPosition(chart);
            }
        }

        private void Chart_MouseMove(object sender, MouseEventArgs e)
        {
            // A button released outside the chart ends the drag too.
            if (dragFrom == null || e.LeftButton != MouseButtonState.Pressed)
            {
                dragFrom = null;
                return;
            }
            Point at = e.GetPosition(chart);
            Vector moved = at - dragFrom.Value;
            dragFrom = at;
            Point pan = chart.PanOffset;
            chart.SetView(chart.Zoom, new Point(
                pan.X + (PanMode.HasFlag(ChartPanZoomMode.Horizontal) ? moved.X : 0),
                pan.Y + (PanMode.HasFlag(ChartPanZoomMode.Vertical) ? moved.Y : 0)));
        }

        private void Chart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            dragFrom = null;
        }
    }
}
