using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The beam position of a quadrant sensor over the buffer: X and Y against sample order, with
    /// zero in the middle. X and Y run from -1 to 1 across the aperture; the zoom factor
    /// magnifies them as on the target.
    /// </summary>
    public class PositionStabilityChart : PositionStabilityView
    {
        // At most this many points per line, so a full buffer stays quick to draw.
        private const int MaximumPoints = 1000;

        protected override void Redraw()
        {
            Children.Clear();
            double width = ActualWidth;
            double middle = ActualHeight / 2;
            if (width <= 0 || middle <= 0)
            {
                return;
            }
            Children.Add(new Line { X1 = 0, Y1 = middle, X2 = width, Y2 = middle, Stroke = Brushes.Gray });
            if (CaptureBuffer == null)
            {
                return;
            }

            var records = CaptureBuffer.OfType<DataRecordQuad>().ToList();
            if (records.Count < 2)
            {
                return;
            }
            int step = Math.Max(1, records.Count / MaximumPoints);
            var x = new Polyline { Stroke = Brushes.Blue };
            var y = new Polyline { Stroke = Brushes.Red };
            for (int i = 0; i < records.Count; i += step)
            {
                double left = width * i / (records.Count - 1);
                x.Points.Add(new Point(left, middle - records[i].X * ZoomFactor * middle));
                y.Points.Add(new Point(left, middle - records[i].Y * ZoomFactor * middle));
            }
            Children.Add(x);
            Children.Add(y);
        }
    }
}
