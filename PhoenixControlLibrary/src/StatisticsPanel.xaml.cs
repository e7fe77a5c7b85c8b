using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The statistics of the capture buffer, of the bounds and selection set by the trend's
    /// cursors, and of the pulse analysis, each section an expander of labeled values. The
    /// context menu of a section chooses which of its values show.
    /// </summary>
    public partial class StatisticsPanel : UserControl
    {
        /// <summary>
        /// The panel on show, which the trend panel refreshes through Update after it moves the
        /// cursors or analyses the pulses.
        /// </summary>
        private static StatisticsPanel Current;

        private readonly StatisticsPanelSettings PanelSettings;
        private CaptureBuffer CaptureBuffer;
        private Units Units = Units.Watts;

        public StatisticsPanel()
        {
            InitializeComponent();
            PanelSettings = new StatisticsPanelSettings
            {
                Buffer = Section(BufferExpander, BufferPanel),
                Bounds = Section(BoundsExpander, BoundsPanel),
                Selection = Section(SelectionExpander, SelectionPanel),
                Analysis = Section(AnalysisExpander, AnalysisPanel),
            };
            PanelSettings.SetDefaults();
            Current = this;
        }

        private static StatisticsPanelSection Section(Expander expander, Panel panel)
        {
            var section = new StatisticsPanelSection(expander, panel);
            var menu = new ContextMenu();
            foreach (LabeledValue labeledValue in section.Labels.Values)
            {
                menu.Items.Add(labeledValue.GetMenuItem());
            }
            expander.ContextMenu = menu;
            return section;
        }

        private IEnumerable<StatisticsPanelSection> Sections
        {
            get { return new[] { PanelSettings.Buffer, PanelSettings.Bounds, PanelSettings.Selection, PanelSettings.Analysis }; }
        }

        /// <summary>
        /// Which sections are expanded and which values show.
        /// </summary>
        public string Settings
        {
            get { return PanelSettings.Settings; }
            set { PanelSettings.Settings = value; }
        }

        /// <summary>
        /// The buffer holds samples in the selected units; the auxiliary units are those of the
        /// measurement panel.
        /// </summary>
        public void SetUnits(Units selectedUnits, Units auxUnits)
        {
            Units = selectedUnits;
            UpdateStats();
        }

        public void AttachCaptureBuffer(CaptureBuffer captureBuffer)
        {
            CaptureBuffer = captureBuffer;
            UpdateStats();
        }

        public void Clear()
        {
            CaptureBuffer = null;
            ClearStats();
        }

        /// <summary>
        /// Empties the statistics too, so nothing of an earlier run shows in the next one.
        /// </summary>
        public void ClearStats()
        {
            ServiceLocator.Statistics.Clear();
            Blank(Sections);
        }

        private static void Blank(IEnumerable<StatisticsPanelSection> sections)
        {
            foreach (var section in sections)
            {
                foreach (LabeledValue labeledValue in section.Labels.Values)
                {
                    labeledValue.Value = "";
                }
            }
        }

        public void NumberResolution_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            UpdateStats();
        }

        public static void Update()
        {
            if (Current != null)
            {
                Current.UpdateSelection();
            }
        }

        /// <summary>
        /// Shows the program's statistics, which it loads from the buffer, or from the pulse
        /// energies in LPEM mode.
        /// </summary>
        public void UpdateStats()
        {
            Blank(Sections);
            Units units = ServiceLocator.Meter.LPEM_Mode_IsSelected ? Units.Joules : Units;
            ShowStatistics(ServiceLocator.Statistics, units, StatCount, StatMean, StatMin, StatMax, StatStddev);
            Statistics statistics = ServiceLocator.Statistics;
            if (statistics.Count > 0)
            {
                StatSpread.Value = (statistics.Maximum - statistics.Minimum).FormatWithSuffix(units);
            }
            if (CaptureBuffer != null && CaptureBuffer.Count > 0)
            {
                StatDuration.Value = (CaptureBuffer.Last.Timestamp - CaptureBuffer.First.Timestamp).TotalSeconds.FormatWithSuffix(Units.Seconds);
            }
            UpdateSelection();
        }

        private static void ShowStatistics(Statistics statistics, Units units, LabeledValue count, LabeledValue mean,
                                           LabeledValue minimum, LabeledValue maximum, LabeledValue deviation)
        {
            count.Value = ValueFormatter.Format(statistics.Count);
            if (statistics.Count > 0)
            {
                mean.Value = statistics.Mean.FormatWithSuffix(units);
                minimum.Value = statistics.Minimum.FormatWithSuffix(units);
                maximum.Value = statistics.Maximum.FormatWithSuffix(units);
                deviation.Value = statistics.StandardDeviation.FormatWithSuffix(units);
            }
        }

        /// <summary>
        /// The bounds, selection and analysis sections, which follow the trend's cursors.
        /// </summary>
        private void UpdateSelection()
        {
            Blank(new[] { PanelSettings.Bounds, PanelSettings.Selection, PanelSettings.Analysis });
            Computations computations = ServiceLocator.Computations;
            if (CaptureBuffer == null || !computations.SelectionActive)
            {
                return;
            }
            BufferBounds bounds = computations.BufferBounds;
            BoundsStart.Value = ValueFormatter.FormatWithSuffix(bounds.First, CaptureBuffer.Sensor_IsPyro, true);
            BoundsStop.Value = ValueFormatter.FormatWithSuffix(bounds.Last, CaptureBuffer.Sensor_IsPyro, true);
            BoundsDuration.Value = (bounds.Last - bounds.First).TotalSeconds.FormatWithSuffix(Units.Seconds);
            BoundsLower.Value = bounds.Lower.FormatWithSuffix(Units);
            BoundsUpper.Value = bounds.Upper.FormatWithSuffix(Units);

            var selection = new Statistics();
            selection.AddRange(CaptureBuffer.Slice(bounds));
            ShowStatistics(selection, Units, SelectionCount, SelectionMean, SelectionMin, SelectionMax, SelectionStddev);

            PulseAnalysisResults results = computations.PulseAnalysisResults;
            if (!ServiceLocator.PulseAnalysisOptions.PulseAnalysisEnabled)
            {
                return;
            }
            var pulses = results.Pulses.ToList();
            PulseCount.Value = ValueFormatter.Format(pulses.Count);
            if (pulses.Count > 0)
            {
                PulsePeakPower.Value = results.Mean.PeakPower.FormatWithSuffix(Units.Watts);
                PulseAveragePower.Value = results.Mean.AveragePower.FormatWithSuffix(Units.Watts);
                PulseWidth.Value = pulses.Average(pulse => pulse.MiddleWidth).FormatWithSuffix(Units.Seconds);
                PulseEnergy.Value = pulses.Average(pulse => pulse.Energy.Total).FormatWithSuffix(Units.Joules);
            }
        }

        /// <summary>
        /// Writes the values on show, section by section, to a text file the user names.
        /// </summary>
        public void ExportReport()
        {
            var dialog = new SaveFileDialog
            {
                Title = "Export Statistics",
                InitialDirectory = StandardPathnames.DesktopFolder,
                FileName = "Statistics " + StandardPathnames.TimestampString,
                Filter = "TXT Files (*.txt)|*.txt",
                DefaultExt = ".txt"
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            using (var writer = File.CreateText(dialog.FileName))
            {
                foreach (var section in Sections)
                {
                    writer.WriteLine(section.Expander.Header);
                    foreach (LabeledValue labeledValue in section.Labels.Values.Where(value => value.IsVisible))
                    {
                        writer.WriteLine("{0}\t{1}", labeledValue.Label, labeledValue.Value);
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
