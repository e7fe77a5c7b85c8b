/*
 * Draws a histogram of the attached buffer's samples on a canvas and lets the user change how it
 * is binned. HistogramOptions holds that state: it turns the meter's range into a span through
 * GetSpan, counts the records into bins and out-of-span tallies, and round-trips as a string
 * through Encode and Decode. Every change ends in Redraw, which rebuilds the labels and bars from
 * scratch. The triggers are a new or cleared buffer, decoded settings, a range or resolution
 * event, a resize, or closing the settings window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// A histogram of the buffer's samples; the HistogramSettings window chooses its bins, span
    /// and what it counts apart.
    /// </summary>
    public partial class HistogramPanel : UserControl
    {
        /// <summary>
        /// Never replaced, so the user's settings outlive buffer changes and redraws.
        /// </summary>
        private readonly HistogramOptions Options = new HistogramOptions();
        private CaptureBuffer CaptureBuffer;

        public HistogramPanel()
        {
            InitializeComponent();
        }

        public string EncodeUserSettings()
        {
            return Options.Encode();
        }

        public void DecodeUserSettings(string settings)
        {
            Options.Decode(settings);
            Redraw();
        }

        public void AttachCaptureBuffer(CaptureBuffer captureBuffer)
        {
            CaptureBuffer = captureBuffer;
            Redraw();
        }

        public void Clear()
        {
            // With no buffer, Records yields nothing, so Redraw counts an empty sequence.
            CaptureBuffer = null;
            Redraw();
        }

        public void MainWindow_Range_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            Redraw();
        }

        public void MainWindow_NumberResolution_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            Redraw();
        }

        private IEnumerable<DataRecordSingle> Records
        {
            // A missing buffer reads as an empty sequence, so Count and SetDataRange are never
            // handed null.
            get { return CaptureBuffer ?? Enumerable.Empty<DataRecordSingle>(); }
        }

        /// <summary>
        /// Under auto range the span reaches the largest range.
        /// </summary>
        private double CurrentRange
        {
            get
            {
                Meter meter = ServiceLocator.Meter;
                return meter.AutoRangeSelected ? meter.RangeTable.Maximum : meter.SelectedRange;
            }
        }

        private void Redraw()
        {
            // Bars are added afresh on each call, so the ones from the last call must go first.
            HistogramCanvas.Children.Clear();
            double minimum, maximum;
            // GetSpan takes the meter's range and gives the limits that both the counting and the
            // axis labels below use.
            Options.GetSpan(CurrentRange, out minimum, out maximum);
            HistogramCounts counts = Options.Count(Records, minimum, maximum);

            Units units = Units.SelectedUnits ?? Units.Watts;
            MinimumTextBlock.Text = minimum.FormatWithSuffix(units);
            MaximumTextBlock.Text = maximum.FormatWithSuffix(units);
            // Only the tallies the user ticked show, joined by three spaces, as in "Over: 3
            // Missed: 1".
            var apart = new List<string>();
            if (Options.ShowOver) apart.Add("Over: " + counts.Over);
            if (Options.ShowUnder) apart.Add("Under: " + counts.Under);
            if (Options.ShowMissed) apart.Add("Missed: " + counts.Missed);
            CountsTextBlock.Text = string.Join("   ", apart);

            // Bins share the canvas width evenly: a 400 px canvas with 20 bins gives 20 px bars.
            double width = HistogramCanvas.ActualWidth / counts.Bins.Length;
            double height = HistogramCanvas.ActualHeight;
            int tallest = counts.Bins.Max();
            // With every bin empty, the bar heights below would divide by zero, and a collapsed
            // canvas has nothing to draw on. The labels set above stay while the canvas stays
            // empty.
            if (tallest == 0 || height <= 0)
            {
                return;
            }
            for (int i = 0; i < counts.Bins.Length; i++)
            {
                // Heights scale to the tallest bin: on a 200 px canvas, a bin of 5 against a
                // tallest of 10 gets a 100 px bar.
                var bar = new Rectangle
                {
                    Width = width,
                    Height = height * counts.Bins[i] / tallest,
                    Fill = Brushes.SteelBlue,
                    Stroke = Brushes.White
                };
                Canvas.SetLeft(bar, i * width);
                // Canvas Y grows downward, so the top is the height left above the bar, which
                // stands the bars on the bottom edge.
                Canvas.SetTop(bar, height - bar.Height);
                HistogramCanvas.Children.Add(bar);
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight change with layout, so the bars are rebuilt at the new
        /// size.
        /// </summary>
        private void HistogramCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// The window shows the options and hands back what the user left in it when closed;
        /// Recompute takes the span of the data at once.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            var window = new HistogramSettings { Owner = Window.GetWindow(this) };
            window.BinCountCombo.ItemsSource = HistogramOptions.BinCounts;
            window.BinCountCombo.SelectedItem = Options.BinCount;
            window.CurrentRangeRadioButton.IsChecked = Options.Range == HistogramRange.CurrentRange;
            window.FromDataRadioButton.IsChecked = Options.Range == HistogramRange.FromData;
            window.ExplicitMinMaxRadioButton.IsChecked = Options.Range == HistogramRange.Explicit;
            window.ExplicitRangeMin.Text = Options.ExplicitMinimum.ToString();
            window.ExplicitRangeMax.Text = Options.ExplicitMaximum.ToString();
            window.ShowOver.IsChecked = Options.ShowOver;
            window.ShowUnder.IsChecked = Options.ShowUnder;
            window.ShowMissed.IsChecked = Options.ShowMissed;
            window.ExcludeNegative.IsChecked = Options.ExcludeNegative;
            // Recompute checks the data-span button and takes the span from the records at once.
            // It first copies the exclude box into Options, so Options holds the box's current
            // state when SetDataRange runs.
            window.RecomputeButton.Click += (s, args) =>
            {
                window.FromDataRadioButton.IsChecked = true;
                Options.ExcludeNegative = window.ExcludeNegative.IsChecked == true;
                Options.SetDataRange(Records);
            };
            // ShowDialog blocks until the window closes; everything below reads what the user left
            // in it, whichever way it was closed.
            window.ShowDialog();

            // An empty selection is not an int and keeps the previous bin count.
            if (window.BinCountCombo.SelectedItem is int binCount)
            {
                Options.BinCount = binCount;
            }
            Options.ShowOver = window.ShowOver.IsChecked == true;
            Options.ShowUnder = window.ShowUnder.IsChecked == true;
            Options.ShowMissed = window.ShowMissed.IsChecked == true;
            Options.ExcludeNegative = window.ExcludeNegative.IsChecked == true;
            double value;
            // A typed limit that is not a number keeps the one before.
            if (double.TryParse(window.ExplicitRangeMin.Text, out value)) Options.ExplicitMinimum = value;
            if (double.TryParse(window.ExplicitRangeMax.Text, out value)) Options.ExplicitMaximum = value;
            // If neither the data nor the explicit button is checked, the current range is used.
            HistogramRange range = window.FromDataRadioButton.IsChecked == true ? HistogramRange.FromData
                                 : window.ExplicitMinMaxRadioButton.IsChecked == true ? HistogramRange.Explicit
                                 : HistogramRange.CurrentRange;
            // Choosing the data's span takes it now; Recompute takes it again later.
            if (range == HistogramRange.FromData && Options.Range != HistogramRange.FromData)
            {
                Options.SetDataRange(Records);
            }
            // Range is set only after the comparison above, which needs the previous mode.
            Options.Range = range;
            Redraw();
        }
    }
}
