/*
 * Shared brushes and dash patterns give each kind of chart annotation its colour and line style.
 * Cursor, tracking, trigger and pulse-analysis annotations assign them in their constructors. Each
 * field is one shared instance, so changing a property on one of them shows on every annotation
 * that uses it.
 */
using System.Windows.Media;

namespace PhoenixControlLibrary.Annotations
{
    public static class Constants
    {
        /// <summary>
        /// This brush carries its own 0.5 opacity. GridLineAnnotationTriggerMarker also sets the
        /// line's Opacity to 0.5, so trigger time lines render at about 0.25 overall.
        /// </summary>
        public static readonly Brush TriggerTimeBrush = new SolidColorBrush(Colors.Red) { Opacity = 0.5 };
        public static readonly Brush TriggerLevelBrush = new SolidColorBrush(Colors.Green);

        public static readonly Brush PreTriggerTimeBrush = new SolidColorBrush(Colors.Blue);

        public static readonly Brush LPEM_SearchingBrush = new SolidColorBrush(Colors.DarkOrange);
        public static readonly Brush LPEM_EnergyBrush = new SolidColorBrush(Colors.DarkMagenta);

        public static readonly Brush CursorsBrush = new SolidColorBrush(Colors.DarkRed);
        public static readonly Brush TrackingBrush = new SolidColorBrush(Colors.Black);
        public static readonly Brush AnalysisLevelsBrush = new SolidColorBrush(Colors.Aqua);
        public static readonly Brush AnalysisStartTimesBrush = new SolidColorBrush(Colors.LightGreen);
        public static readonly Brush AnalysisStopTimesBrush = new SolidColorBrush(Colors.DarkOrange);
        public static readonly Brush AnalysisPeakTimesBrush = new SolidColorBrush(Colors.DarkRed);
        /// <summary>
        /// WPF dash lengths are multiples of the stroke thickness. At thickness 1, {4, 1} draws
        /// 4-pixel dashes with 1-pixel gaps, and {8, 1} doubles the dash length.
        /// </summary>
        public static readonly DoubleCollection DefaultDashArray = new DoubleCollection { 4, 1 };
        public static readonly DoubleCollection AlternateDashArray = new DoubleCollection { 8, 1 };

        public static readonly DoubleCollection FineDashArray = new DoubleCollection { 2, 2 };
        public static readonly DoubleCollection ShortDashArray = new DoubleCollection { 2, 4 };
        public static readonly DoubleCollection ShortDotArray = new DoubleCollection { 1, 3 };
        /// <summary>
        /// The pattern is a 50-unit dash, 4 gap, 4 dash, 4 gap, then it repeats, giving a
        /// long-short centre-line look.
        /// </summary>
        public static readonly DoubleCollection CenterLineArray = new DoubleCollection { 50, 4, 4, 4 };
    }
}
