using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PhoenixControlLibrary.Scaling;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// How the tuning panel draws the level: one bar, or a line of the latest levels. The values
    /// are saved as numbers, so new ones go at the end.
    /// </summary>
    public enum TuningChartSubType
    {
        Bar,
        Line
    }

    /// <summary>
    /// Shows the latest level large and as a bar or line between the minimum and maximum of its
    /// scale, for tuning a laser by eye. The scale offers the meter's ranges.
    /// </summary>
    public partial class TuningPanel : UserControl
    {
        // The line keeps this many of the latest levels.
        private const int HistoryLength = 200;

        private readonly List<double> History = new List<double>();
        private TuningChartSubType chartType;
        private Units Units = Units.Watts;

        public ScaleManagerTuning ScaleManagerTuning { get; private set; }

        public TuningPanel()
        {
            InitializeComponent();
            ScaleManagerTuning = new ScaleManagerTuning(MinimumCombo, MaximumCombo, updated => Redraw());
            ChartType = TuningChartSubType.Bar;
        }

        protected Meter Meter
        {
            get { return ServiceLocator.Meter; }
        }

        public TuningChartSubType ChartType
        {
            get { return chartType; }
            set
            {
                chartType = value;
                BarChart_MenuItem.IsChecked = value == TuningChartSubType.Bar;
                LineChart_MenuItem.IsChecked = value == TuningChartSubType.Line;
                Redraw();
            }
        }

        public void SetUnits(Units units)
        {
            Units = units;
            Clear();
        }

        public void UpdatePosition(DataRecordSingle record)
        {
            History.Add(record.Measurement);
            if (History.Count > HistoryLength)
            {
                History.RemoveAt(0);
            }
            ValueTextBlock.Text = record.Measurement.FormatWithSuffix(Units);
            Redraw();
        }

        public void Range_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            ScaleManagerTuning.SetRangeTable(Meter.RangeTable);
        }

        /// <summary>
        /// A new meter, mode or number resolution changes the ranges or how they read.
        /// </summary>
        public void Stuff_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            ScaleManagerTuning.SetRangeTable(Meter.RangeTable);
            Clear();
        }

        private void Clear()
        {
            History.Clear();
            ValueTextBlock.Text = "";
            Redraw();
        }

        /// <summary>
        /// An Auto maximum is the selected range, or the largest range under auto range.
        /// </summary>
        private double ScaleMaximum
        {
            get
            {
                if (!ScaleManagerTuning.MaximumIsAuto)
                {
                    return ScaleManagerTuning.SelectedMaximum;
                }
                double range = Meter.SelectedRange;
                return range > 0 ? range : ScaleManagerTuning.ActualMaximum;
            }
        }

        private void Redraw()
        {
            TuningCanvas.Children.Clear();
            double width = TuningCanvas.ActualWidth;
            double height = TuningCanvas.ActualHeight;
            double minimum = ScaleManagerTuning.SelectedMinimum;
            double span = ScaleMaximum - minimum;
            if (History.Count == 0 || width <= 0 || height <= 0 || !(span > 0))
            {
                return;
            }
            Func<double, double> fraction = value => Math.Max(0, Math.Min(1, (value - minimum) / span));

            if (ChartType == TuningChartSubType.Bar)
            {
                var bar = new Rectangle { Width = width * fraction(History.Last()), Height = height / 2, Fill = Brushes.SteelBlue };
                Canvas.SetTop(bar, height / 4);
                TuningCanvas.Children.Add(bar);
            }
            else
            {
                var line = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 2 };
                for (int i = 0; i < History.Count; i++)
                {
                    line.Points.Add(new Point(width * i / (HistoryLength - 1), height * (1 - fraction(History[i]))));
                }
                TuningCanvas.Children.Add(line);
            }
        }

        private void TuningCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        private void ChartType_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ChartType = sender == LineChart_MenuItem ? TuningChartSubType.Line : TuningChartSubType.Bar;
        }
    }
}
