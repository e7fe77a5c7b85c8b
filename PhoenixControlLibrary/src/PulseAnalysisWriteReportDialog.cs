/*
 * Writes the results of the last pulse analysis to a TSV file the user names. ShowDialog asks for
 * the name and calls Write only when the user confirms. Write reads PulseAnalysisResults from the
 * meter's computations at that moment. The file holds two mean lines, a blank line, a header row
 * and one row per pulse.
 */
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Asks for a file name and writes the results of the last pulse analysis there: the means,
    /// then one tab-separated line per pulse.
    /// </summary>
    public class PulseAnalysisWriteReportDialog
    {
        private readonly PhoenixMeter PhoenixMeter;

        public PulseAnalysisWriteReportDialog(PhoenixMeter phoenixMeter)
        {
            PhoenixMeter = phoenixMeter;
        }

        /// <summary>
        /// Returns the dialog's own result, so a caller can tell a cancel (false or null) from a
        /// written file.
        /// </summary>
        public bool? ShowDialog()
        {
            var dialog = new SaveFileDialog
            {
                Title = "Export Pulse Analysis Results",
                InitialDirectory = StandardPathnames.DesktopFolder,
                FileName = "Pulse Analysis " + StandardPathnames.TimestampString,
                Filter = "TSV Files (*.tsv)|*.tsv",
                DefaultExt = ".tsv"
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                Write(dialog.FileName);
            }
            return result;
        }

        private void Write(string filename)
        {
            PulseAnalysisResults results = PhoenixMeter.Computations.PulseAnalysisResults;
            // Invariant culture keeps the decimal separator a period whatever the user's locale,
            // so the numbers read alike on any machine.
            CultureInfo invariant = CultureInfo.InvariantCulture;
            // CreateText replaces any existing file of the same name.
            using (var writer = File.CreateText(filename))
            {
                writer.WriteLine("Mean peak power (W)\t{0}", results.Mean.PeakPower.ToString(invariant));
                writer.WriteLine("Mean average power (W)\t{0}", results.Mean.AveragePower.ToString(invariant));
                writer.WriteLine();
                // The six header columns follow the order of the fields written for each pulse
                // below.
                writer.WriteLine("Pulse\tEnergy start\tEnergy stop\tPeak power time\tWidth (s)\tEnergy (J)");
                foreach (PulseProperties pulse in results.Pulses)
                {
                    writer.WriteLine(string.Join("\t",
                        pulse.Index.ToString(invariant),
                        pulse.Energy.StartTime.ToStringMicrosec(),
                        pulse.Energy.StopTime.ToStringMicrosec(),
                        pulse.Energy.PeakPowerTime.ToStringMicrosec(),
                        pulse.MiddleWidth.ToString(invariant),
                        pulse.Energy.Total.ToString(invariant)));
                }
            }
        }
    }
}
