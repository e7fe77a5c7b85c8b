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
    /// The beam position of a quadrant sensor on a target: rings and cross-hairs, the recent
    /// positions of the buffer as a trail and the latest position as a dot. X and Y run from -1
    /// to 1 across the sensor's aperture; the zoom factor magnifies about the centre.
    /// </summary>
    public class PositionStabilityTarget : PositionStabilityView
    {
        // The trail shows only the latest positions, so a full buffer stays quick to draw.
        private const int TrailLength = 500;

        private DataRecordQuad Position;

        /// <summary>
        /// A null position (a record of another sensor) leaves the dot off the target.
        /// </summary>
        public void UpdatePosition(DataRecordQuad position)
        {
            Position = position;
            Redraw();
        }

        protected override void Redraw()
        {
            Children.Clear();
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            if (radius <= 0)
            {
                return;
            }
            Point centre = new Point(ActualWidth / 2, ActualHeight / 2);

            for (int ring = 1; ring <= 4; ring++)
            {
                AddCircle(centre, radius * ring / 4, null, Brushes.LightGray);
            }
            Children.Add(new Line { X1 = centre.X - radius, Y1 = centre.Y, X2 = centre.X + radius, Y2 = centre.Y, Stroke = Brushes.Gray });
            Children.Add(new Line { X1 = centre.X, Y1 = centre.Y - radius, X2 = centre.X, Y2 = centre.Y + radius, Stroke = Brushes.Gray });

            if (CaptureBuffer != null)
            {
                var trail = CaptureBuffer.OfType<DataRecordQuad>().ToList();
                foreach (var record in trail.Skip(Math.Max(0, trail.Count - TrailLength)))
                {
                    AddCircle(ToPoint(record, centre, radius), 1.5, Brushes.SteelBlue, null);
                }
            }
            if (Position != null)
            {
                AddCircle(ToPoint(Position, centre, radius), 4, Brushes.Red, Brushes.DarkRed);
            }
        }

        private Point ToPoint(DataRecordQuad record, Point centre, double radius)
        {
            // Y grows upwards on the target and downwards on the screen.
            return new Point(centre.X + record.X * ZoomFactor * radius, centre.Y - record.Y * ZoomFactor * radius);
        }

        private void AddCircle(Point centre, double radius, Brush fill, Brush stroke)
        {
            var ellipse = new Ellipse { Width = 2 * radius, Height = 2 * radius, Fill = fill, Stroke = stroke };
            SetLeft(ellipse, centre.X - radius);
            SetTop(ellipse, centre.Y - radius);
            Children.Add(ellipse);
        }
    }
}
