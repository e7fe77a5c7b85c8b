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

        public void ClearStats()
        {
            foreach (var section in Sections)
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

        public void UpdateStats()
        {
            ClearStats();
            if (CaptureBuffer == null)
            {
                return;
            }
            // In LPEM mode the buffer's statistics are those of its pulse energies.
            IEnumerable<DataRecordSingle> records = CaptureBuffer;
            Units units = Units;
            if (ServiceLocator.Meter.LPEM_Mode_IsSelected)
            {
                records = CaptureBuffer.EnergyRecords.Data;
                units = Units.Joules;
            }
            var summary = new RecordSummary(records);
            StatCount.Value = ValueFormatter.Format(summary.Count);
            if (summary.Count > 0)
            {
                StatMean.Value = summary.Mean.FormatWithSuffix(units);
                StatMin.Value = summary.Minimum.FormatWithSuffix(units);
                StatMax.Value = summary.Maximum.FormatWithSuffix(units);
                StatStddev.Value = summary.StandardDeviation.FormatWithSuffix(units);
                StatSpread.Value = (summary.Maximum - summary.Minimum).FormatWithSuffix(units);
                StatDuration.Value = summary.Duration.TotalSeconds.FormatWithSuffix(Units.Seconds);
            }
            UpdateSelection();
        }

        /// <summary>
        /// The bounds, selection and analysis sections, which follow the trend's cursors.
        /// </summary>
        private void UpdateSelection()
        {
            foreach (var section in new[] { PanelSettings.Bounds, PanelSettings.Selection, PanelSettings.Analysis })
            {
                foreach (LabeledValue labeledValue in section.Labels.Values)
                {
                    labeledValue.Value = "";
                }
            }
            Computations computations = ServiceLocator.Computations;
            if (CaptureBuffer == null || computations == null || !computations.SelectionActive)
            {
                return;
            }
            BufferBounds bounds = computations.BufferBounds;
            BoundsStart.Value = ValueFormatter.FormatWithSuffix(bounds.First, CaptureBuffer.Sensor_IsPyro, true);
            BoundsStop.Value = ValueFormatter.FormatWithSuffix(bounds.Last, CaptureBuffer.Sensor_IsPyro, true);
            BoundsDuration.Value = (bounds.Last - bounds.First).TotalSeconds.FormatWithSuffix(Units.Seconds);
            BoundsLower.Value = bounds.Lower.FormatWithSuffix(Units);
            BoundsUpper.Value = bounds.Upper.FormatWithSuffix(Units);

            var summary = new RecordSummary(CaptureBuffer.Slice(bounds));
            SelectionCount.Value = ValueFormatter.Format(summary.Count);
            if (summary.Count > 0)
            {
                SelectionMean.Value = summary.Mean.FormatWithSuffix(Units);
                SelectionMin.Value = summary.Minimum.FormatWithSuffix(Units);
                SelectionMax.Value = summary.Maximum.FormatWithSuffix(Units);
                SelectionStddev.Value = summary.StandardDeviation.FormatWithSuffix(Units);
            }

            if (!ServiceLocator.PulseAnalysisOptions.PulseAnalysisEnabled || computations.PulseAnalysisResults == null)
            {
                return;
            }
            PulseAnalysisResults results = computations.PulseAnalysisResults;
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
