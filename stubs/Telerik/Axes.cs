// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
using System;
using Telerik.Charting;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// An axis of a RadCartesianChart. Its actual range comes from Minimum and Maximum, and from
    /// the series data at an end left unset; its visible range is the part that the chart's zoom
    /// and pan leave on screen.
    /// </summary>
    public abstract class CartesianAxis
    {
        public object Title { get; set; }

        /// <summary>
        /// The chart that holds this axis; it tells whether the axis is horizontal.
        /// </summary>
        internal RadCartesianChart Chart { get; set; }

        /// <summary>
        /// Where a value lies: 0 at the actual minimum, 1 at the actual maximum.
        /// </summary>
        internal abstract double FractionOf(object value);

        internal abstract object ValueAt(double fraction);

        /// <summary>
        /// The least and greatest data values along this axis, or null without data.
        /// </summary>
        internal IComparable[] DataExtremes()
        {
            return Chart == null ? null : Chart.DataExtremes(this);
        }

        /// <summary>
        /// The part of the actual range on screen, as fractions of it; false until the chart has
        /// a size.
        /// </summary>
        internal bool VisibleFractions(out double from, out double to)
        {
            from = to = 0;
            if (Chart == null || Chart.ActualWidth <= 0 || Chart.ActualHeight <= 0)
            {
                return false;
            }
            bool horizontal = this == Chart.HorizontalAxis;
            from = Chart.FractionAt(this, horizontal ? 0 : Chart.ActualHeight);
            to = Chart.FractionAt(this, horizontal ? Chart.ActualWidth : 0);
            return true;
        }
    }

    public class LinearAxis : CartesianAxis
    {
        /// <summary>
        /// An infinite limit is unset: the data decides that end.
        /// </summary>
        public double Minimum { get; set; } = double.NegativeInfinity;
        public double Maximum { get; set; } = double.PositiveInfinity;

        public ValueRange<double> ActualRange
        {
            get
            {
                IComparable[] data = DataExtremes();
                return new ValueRange<double>(
                    !double.IsInfinity(Minimum) ? Minimum : data != null ? Convert.ToDouble(data[0]) : 0.0,
                    !double.IsInfinity(Maximum) ? Maximum : data != null ? Convert.ToDouble(data[1]) : 0.0);
            }
        }

        /// <summary>
        /// Empty until the chart has a size.
        /// </summary>
        public ValueRange<double> ActualVisibleRange
        {
            get
            {
                double from, to;
                if (!VisibleFractions(out from, out to))
                {
                    return new ValueRange<double>();
                }
                return new ValueRange<double>((double)ValueAt(from), (double)ValueAt(to));
            }
        }

        internal override double FractionOf(object value)
        {
            ValueRange<double> range = ActualRange;
            return ((double)value - range.Minimum) / (range.Maximum - range.Minimum);
        }

        internal override object ValueAt(double fraction)
        {
            ValueRange<double> range = ActualRange;
            return range.Minimum + fraction * (range.Maximum - range.Minimum);
        }
    }

    public class DateTimeContinuousAxis : CartesianAxis
    {
        /// <summary>
        /// DateTime.MinValue and DateTime.MaxValue are unset limits: the data decides that end.
        /// </summary>
        public DateTime Minimum { get; set; } = DateTime.MinValue;
        public DateTime Maximum { get; set; } = DateTime.MaxValue;

        public ValueRange<DateTime> ActualRange
        {
            get
            {
                IComparable[] data = DataExtremes();
                return new ValueRange<DateTime>(
                    Minimum != DateTime.MinValue ? Minimum : data != null ? (DateTime)data[0] : DateTime.MinValue,
                    Maximum != DateTime.MaxValue ? Maximum : data != null ? (DateTime)data[1] : DateTime.MinValue);
            }
        }

        /// <summary>
        /// Empty until the chart has a size.
        /// </summary>
        public ValueRange<DateTime> ActualVisibleRange
        {
            get
            {
                double from, to;
                if (!VisibleFractions(out from, out to))
                {
                    return new ValueRange<DateTime>();
                }
                return new ValueRange<DateTime>((DateTime)ValueAt(from), (DateTime)ValueAt(to));
            }
        }

        internal override double FractionOf(object value)
        {
            ValueRange<DateTime> range = ActualRange;
            return (double)((DateTime)value - range.Minimum).Ticks / (range.Maximum - range.Minimum).Ticks;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a time before or after the calendar's range.
        /// </summary>
        internal override object ValueAt(double fraction)
        {
            ValueRange<DateTime> range = ActualRange;
            return range.Minimum.AddTicks((long)(fraction * (range.Maximum - range.Minimum).Ticks));
        }
    }
}
