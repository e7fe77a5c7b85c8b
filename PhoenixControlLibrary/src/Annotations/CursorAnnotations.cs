/*
 * Draggable chart cursors (vertical time lines, horizontal level lines and a tracker dot) report
 * their movement through events and keep ordering rules between linked cursors. A Move call first
 * forwards the same move to an optional Slave, then sets the value and raises Moving, then sets
 * WasMoved, then pushes any partner that would otherwise cross it. A later OnMoved call, made
 * directly or through PartnerCollection.OnMoved, clears WasMoved and raises Moved. NormalDistance
 * gives the on-screen distance from a point to a cursor so a caller can pick the nearest one. The
 * axes come from the static GridLineAnnotation fields, which must be set before any cursor is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PhoenixLibrary;
using Telerik.Windows.Controls.ChartView;

namespace PhoenixControlLibrary.Annotations
{
    public interface ICursorAnnotation
    {
        event Moving Moving;
        event Moved Moved;
        bool WasMoved { get; }

        void Move(DateTime dateTime, double measurement);

        void OnMoved();
    }

    public interface IHasValueObject
    {
        object Value { get; }
    }

    /// <summary>
    /// Returns false when the timestamp and measurement cannot be mapped to a screen point;
    /// NormalDistance then reports 1e6.
    /// </summary>
    public delegate bool ConvertToPointDelegate(DateTime timestamp, double measurement, out Point p);

    public delegate void Moving(DateTime dateTime, double measurement);

    public delegate void Moved(object sender);

    /// <summary>
    /// Base for draggable grid-line cursors, adding partner ordering, an optional slave that
    /// mirrors moves, a mouse cursor and the Moving/Moved events.
    /// </summary>
    public abstract class CursorAnnotation : GridLineAnnotation, ICursorAnnotation
    {
        #region Partners
        public PartnerCollection GreaterPartners { get; protected set; }
        public PartnerCollection LesserPartners { get; protected set; }
        
        /// <summary>
        /// Links two cursors so that lesser's value never exceeds greater's; each side records the
        /// other. Calling it twice for the same pair adds duplicate entries, which only repeats the
        /// ordering checks.
        /// </summary>
        public static void DefinePartners(CursorAnnotation lesser, CursorAnnotation greater)
        {
            if (lesser.GreaterPartners == null) lesser.GreaterPartners = new PartnerCollection();
            if (greater.LesserPartners == null) greater.LesserPartners = new PartnerCollection();
            lesser.GreaterPartners.Add(greater);
            greater.LesserPartners.Add(lesser);
        }
        #endregion

        #region Slave
        public ICursorAnnotation Slave { get; set; }
        #endregion

        #region Cursor
        /// <summary>
        /// Holds the mouse cursor passed to the constructor: SizeWE for vertical cursors, SizeNS
        /// for horizontal ones.
        /// </summary>
        public Cursor ActiveCursor;
        #endregion

        #region Events
        public event Moving Moving;
        public event Moved Moved;

        public bool WasMoved { get; protected set; }

        /// <summary>
        /// WasMoved is cleared before Moved fires, so a handler that moves the cursor again starts
        /// a fresh pending move.
        /// </summary>
        public void OnMoved()
        {
            WasMoved = false;
            if (Moved != null) Moved(this);
        }
        #endregion

        protected CursorAnnotation(CartesianAxis axis, Cursor cursor, Brush stroke = null)
            : base(axis)
        {
            Stroke = stroke ?? Constants.CursorsBrush;
            StrokeThickness = 1.0;
            DashArray = Constants.DefaultDashArray;
            ActiveCursor = cursor;
        }

        public virtual void Move(DateTime dateTime, double measurement)
        {
            // Note: Slave move MUST be called prior to OnMove
            // so that the new value is in the slave when Slave
            // property changed effects occur.
            if (Slave != null)
            {
                Slave.Move(dateTime, measurement);
            }
            OnMove(dateTime, measurement);
            // Set until OnMoved, as PartnerCollection.OnMoved reads it.
            WasMoved = true;
        }

        public void OnMove(DateTime dateTime, double level)
        {
            if (Moving != null) Moving(dateTime, level);
        }

        /// <summary>
        /// Implementations measure along a single screen axis only and return 1e6 when the cursor
        /// is hidden or cannot be placed.
        /// </summary>
        public abstract double NormalDistance(ConvertToPointDelegate convert, double x, double y, DateTime timestamp, double measurement);

        public abstract override string ToString();
    }

    public class CursorAnnotationVertical : CursorAnnotation, IHasValueObject
    {
        public CursorAnnotationVertical(Brush brush = null)
            : base(HorizontalAxis, Cursors.SizeWE, brush)
        {
            Value = DateTime.MinValue;
        }

        public override double NormalDistance(ConvertToPointDelegate convert, double x, double y, DateTime timestamp, double measurement)
        {
            Point p;
            // The cursor's own time is paired with the caller's measurement, so only the X
            // distance counts. For example, a line at pixel 120 and a mouse at 117 give 3.
            if (IsVisible && convert((DateTime)Value, measurement, out p))
            {
                return Math.Abs(p.X - x);
            }
            return 1e6;
        }

        public void Move(DateTime dateTime)
        {
            Move(dateTime, 0);
        }

        /// <summary>
        /// The value is set before base.Move, so Moving handlers and the partner checks see the new
        /// time. Partners must also be vertical cursors, since their Value is cast to DateTime.
        /// </summary>
        public override void Move(DateTime dateTime, double measurement)
        {
            Value = dateTime;
            base.Move(dateTime, measurement);
            if (LesserPartners != null)
            {
                foreach (var partner in LesserPartners)
                {
                    // A lesser partner later than the new time is pulled back to it. For example,
                    // a lesser partner at 10:00:05 moves to 10:00:03 when this cursor moves there.
                    // The strict comparison leaves equal values alone, which ends the chain of
                    // moves between partners.
                    if ((DateTime)partner.Value > dateTime) partner.Move(dateTime, measurement);
                }
            }
            if (GreaterPartners != null)
            {
                foreach (var partner in GreaterPartners)
                {
                    if ((DateTime)partner.Value < dateTime) partner.Move(dateTime, measurement);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("VerticalCursor {0}", ((DateTime)Value).ToStringMicrosec());
        }

        #region IHasValueObject
        object IHasValueObject.Value
        {
            get
            {
                return Value;
            }
        }
        #endregion
    }

    public class CursorAnnotationHorizontal : CursorAnnotation, IHasValueObject
    {
        public CursorAnnotationHorizontal(Brush brush = null)
            : base(VerticalAxis, Cursors.SizeNS, brush)
        {
            Value = 0.0;
        }

        public override double NormalDistance(ConvertToPointDelegate convert, double x, double y, DateTime timestamp, double measurement)
        {
            // An int Value is widened to double. Any other type throws, because the level must be
            // numeric to convert.
            var d = Value is int ? (int)Value : (Value is double ? (double)Value : throw new InvalidOperationException(@"CursorAnnotationHorizontal.NormalDistance non-numeric Value"));
            Point p;
            // The caller's timestamp is paired with this cursor's level, so only the Y distance
            // counts.
            if (IsVisible && convert(timestamp, d, out p))
            {
                return Math.Abs(p.Y - y);
            }
            return 1e6;
        }

        /// <summary>
        /// DateTime.MinValue is passed as the time because a horizontal cursor stores only the
        /// level; the slave and Moving handlers still receive it.
        /// </summary>
        public void Move(double measurement)
        {
            Move(DateTime.MinValue, measurement);
        }

        public override void Move(DateTime dateTime, double measurement)
        {
            Value = measurement;
            base.Move(dateTime, measurement);
            if (LesserPartners != null)
            {
                foreach (var partner in LesserPartners)
                {
                    // Partners must hold a boxed double here, since unboxing needs the exact type.
                    // A greater or equal partner is left where it is.
                    if ((double)partner.Value > measurement) partner.Move(dateTime, measurement);
                }
            }
            if (GreaterPartners != null)
            {
                foreach (var partner in GreaterPartners)
                {
                    if ((double)partner.Value < measurement) partner.Move(dateTime, measurement);
                }
            }
        }

        public override string ToString()
        {
            // The level is shown with a watts suffix.
            return string.Format("HorizontalCursor {0}", ((double)Value).FormatWithSuffix(PhoenixLibrary.Units.Watts));
        }

        #region IHasValueObject
        object IHasValueObject.Value
        {
            get
            {
                return Value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Horizontal analysis-level cursor that starts at the given level and uses the analysis-levels
    /// colour.
    /// </summary>
    public class ThresholdLevelCursor : CursorAnnotationHorizontal, IPulseAnalysisMarker
    {
        public ThresholdLevelCursor(double level) : base(Constants.AnalysisLevelsBrush)
        {
            Value = level;
        }
    }

    /// <summary>
    /// Tracker dot, a 6×6 ellipse placed at a time and measurement pair. It takes the same static
    /// axes as the grid lines and has no slave or partners.
    /// </summary>
    public class TrackerIntersectAnnotation : CartesianCustomAnnotation, ICursorAnnotation, ITrackerCursorMarker
    {
        public TrackerIntersectAnnotation()
        {
            HorizontalAxis = GridLineAnnotation.HorizontalAxis;
            VerticalAxis = GridLineAnnotation.VerticalAxis;
            // The -3, -3 translation, half the ellipse size, centres the dot on the data point
            // instead of placing its top-left corner there.
            var ellipse = new System.Windows.Shapes.Ellipse()
            {
                Width = 6,
                Height = 6,
                Fill = System.Windows.Media.Brushes.White,
                Stroke = System.Windows.Media.Brushes.DarkBlue,
                StrokeThickness = 1.0,
                Visibility = Visibility.Visible,
                RenderTransform = new System.Windows.Media.TranslateTransform(-3, -3)
            };
            Content = ellipse;
        }

        /// <summary>
        /// X and Y hide the base properties with typed access. The casts require HorizontalValue to
        /// hold a DateTime and VerticalValue to hold a double.
        /// </summary>
        public new DateTime X
        {
            get { return (DateTime)HorizontalValue; }
            set { HorizontalValue = value; }
        }
        public new double Y
        {
            get { return (double)VerticalValue; }
            set { VerticalValue = value; }
        }

        #region Moved

        public bool WasMoved { get; protected set; }

        /// <summary>
        /// Both coordinates are set before Moving fires, so handlers read the new position.
        /// </summary>
        public void Move(DateTime dateTime, double measurement)
        {
            HorizontalValue = dateTime;
            VerticalValue = measurement;
            OnMove(dateTime, measurement);
            WasMoved = true;
        }

        public event Moving Moving;

        public void OnMove(DateTime dateTime, double level)
        {
            if (Moving != null)
            {
                Moving(dateTime, level);
            }
        }

        public event Moved Moved;

        public void OnMoved()
        {
            WasMoved = false;
            if (Moved != null)
            {
                Moved(this);
            }
        }

        #endregion Moved

    }

    /// <summary>
    /// Passing null gives CursorsBrush first; the stroke and dash are then replaced with the
    /// tracking style.
    /// </summary>
    public class HorizontalTrackingCursor : CursorAnnotationHorizontal, ITrackerCursorMarker
    {
        public HorizontalTrackingCursor() : base(null)
        {
            StrokeThickness = 1;
            Stroke = Constants.TrackingBrush;
            DashArray = Constants.FineDashArray;
        }
    }

    public class VerticalTrackingCursor : CursorAnnotationVertical, ITrackerCursorMarker
    {
        public VerticalTrackingCursor() : base(null)
        {
            StrokeThickness = 1;
            Stroke = Constants.TrackingBrush;
            DashArray = Constants.FineDashArray;
        }
    }

    /// <summary>
    /// The cursors linked by DefinePartners; OnMoved raises Moved only on those whose WasMoved flag
    /// is still set.
    /// </summary>
    public class PartnerCollection : List<CursorAnnotation>
    {
        /// <summary>
        /// Forwards to List.Add without checks, so duplicates are kept.
        /// </summary>
        public void Add(CursorAnnotation partner)
        {
            base.Add(partner);
        }

        /// <summary>
        /// Partners pushed by a Move still have WasMoved set. Each of them raises Moved once here,
        /// and its flag is cleared so a second call does nothing.
        /// </summary>
        public void OnMoved()
        {
            foreach (var partner in this)
            {
                if (partner.WasMoved)
                {
                    partner.OnMoved();
                }
            }
        }
    }

}
