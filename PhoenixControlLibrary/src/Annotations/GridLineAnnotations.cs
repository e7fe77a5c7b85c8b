/*
 * Non-draggable chart lines mark times (vertical lines) and levels (horizontal lines), such as
 * trigger positions, searching and energy times, pre-trigger time, and pulse-analysis levels and
 * times. The base constructor attaches each line to one of two static axes that the cursors also
 * use. Subclasses only choose the value, colour, thickness, opacity or dash pattern. The marker
 * interfaces on the subclasses let callers group lines by role.
 */
using System;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace PhoenixControlLibrary.Annotations
{
    public abstract class GridLineAnnotation : CartesianGridLineAnnotation
    {
        public const int DefaultThickness = 1;

        /// <summary>
        /// These axes are shared by every annotation and are read at construction. A line built
        /// while they are null keeps a null Axis.
        /// </summary>
        public static CartesianAxis HorizontalAxis = null;
        public static CartesianAxis VerticalAxis = null;

        public bool IsVertical
        {
            get
            {
                // A vertical line marks a time, so it sits on the horizontal axis. If both this
                // line's Axis and HorizontalAxis are null, the comparison is true.
                return (Axis == HorizontalAxis);
            }
        }

        protected GridLineAnnotation(CartesianAxis axis)
        {
            Axis = axis;
            // Subclasses may set a thicker stroke after this base constructor runs.
            StrokeThickness = DefaultThickness;
        }
    }

    public class GridLineAnnotationVertical : GridLineAnnotation
    {
        public GridLineAnnotationVertical(DateTime dateTime)
            : base(HorizontalAxis)
        {
            Value = dateTime;
        }
    }

    public class GridLineAnnotationHorizontal : GridLineAnnotation
    {
        public GridLineAnnotationHorizontal(double measurement)
            : base(VerticalAxis)
        {
            Value = measurement;
        }
    }

    public class GridLineAnnotationTriggerMarker : GridLineAnnotationVertical, ITriggerMarker
    {
        public GridLineAnnotationTriggerMarker(DateTime dateTime) : base(dateTime)
        {
            Stroke = Constants.TriggerTimeBrush;
            // This line opacity multiplies with the brush's own 0.5 opacity.
            Opacity = 0.5;
        }
    }
    

    public class GridLineAnnotationSearchingMarker : GridLineAnnotationVertical, ITriggerMarker
    {
        public GridLineAnnotationSearchingMarker(DateTime dateTime)
            : base(dateTime)
        {
            Stroke = Constants.LPEM_SearchingBrush;
            // A thickness of 3 sets searching markers apart from the 1-pixel default lines.
            StrokeThickness = 3;
            Opacity = 0.5;
        }
    }

    public class GridLineAnnotationEnergyTimeMarker : GridLineAnnotationVertical, ITriggerMarker
    {
        public GridLineAnnotationEnergyTimeMarker(DateTime dateTime)
            : base(dateTime)
        {
            Stroke = Constants.LPEM_EnergyBrush;
            StrokeThickness = 3;
            Opacity = 0.5;
        }
    }

    public class GridLinePreTriggerTimeMarker : GridLineAnnotationVertical, ITriggerMarker
    {
        public GridLinePreTriggerTimeMarker(DateTime dateTime)
            : base(dateTime)
        {
            Stroke = Constants.PreTriggerTimeBrush;
            Opacity = 0.5;
        }
    }

    public class GridLineAnnotationTriggerLevel : GridLineAnnotationHorizontal, ITriggerMarker
    {
        public GridLineAnnotationTriggerLevel(double measurement)
            : base(measurement)
        {
            Stroke = Constants.TriggerLevelBrush;
        }
    }

    public abstract class PulseLevelMarker : GridLineAnnotationHorizontal, IPulseAnalysisMarker
    {
        protected PulseLevelMarker(double level, Brush brush) : base(level)
        {
            Stroke = brush;
        }
    }

    public class MinMaxMeanLevelMarker : PulseLevelMarker
    {
        public MinMaxMeanLevelMarker(double level) : base(level, Brushes.Blue) { }
    }

    public class PeakPowerLevelMarker : PulseLevelMarker
    {
        public PeakPowerLevelMarker(double level) : base(level, Brushes.Red) { }
    }

    public class EnergyBaselineMarker : PulseLevelMarker
    {
        public EnergyBaselineMarker(double level) : base(level, Brushes.Blue)
        {
            // This marker shares blue with MinMaxMeanLevelMarker, and the centre-line dash tells
            // the two apart.
            DashArray = Constants.CenterLineArray;
        }
    }

    public abstract class PulseTimeMarker : GridLineAnnotationVertical, IPulseAnalysisMarker
    {
        protected PulseTimeMarker(DateTime dateTime, Brush brush) : base(dateTime)
        {
            Stroke = brush;
        }
    }

    public class StartTimeMarker : PulseTimeMarker
    {
        public StartTimeMarker(DateTime dateTime) : base(dateTime, Constants.AnalysisStartTimesBrush) { }
    }

    public class StopTimeMarker : PulseTimeMarker
    {
        public StopTimeMarker(DateTime dateTime) : base(dateTime, Constants.AnalysisStopTimesBrush) { }
    }

    public class PeakPowerTimeMarker : PulseTimeMarker
    {
        public PeakPowerTimeMarker(DateTime dateTime) : base(dateTime, Constants.AnalysisPeakTimesBrush)
        {
            // The centre-line dash sets the peak time line apart from the solid start and stop
            // lines.
            DashArray = Constants.CenterLineArray;
        }
    }
}
