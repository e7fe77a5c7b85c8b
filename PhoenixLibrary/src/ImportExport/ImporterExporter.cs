/*
 * Write puts out the header lines, the column line, the samples and then the energy records; Read
 * walks the lines with one flag, matching header lines by their first field until the column line
 * and treating every later line as a record. WriteColumns and WriteRecord are also what DataLogger
 * uses, so a data log reads back through the same ParseRecord path. Both directions take the
 * separator from the file name alone, and both write and read numbers in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharedLibrary;

namespace PhoenixLibrary.ImportExport
{
    /// <summary>
    /// The buffer file: a few header lines (units, sensor kind, selection, tracker), the column
    /// line, then one line per sample; the fields are separated by commas in a .csv file and by
    /// tabs in any other. Energy records follow the samples, each line marked Energy. A data log
    /// is written with the column line and the samples only, so it imports as well. Times are
    /// written as the seconds of ToSeconds, the elapsed seconds of the run that the trend shows.
    /// </summary>
    public static class ImporterExporter
    {
        /// <summary>
        /// The extension file dialogs add for buffer files.
        /// </summary>
        public static string DefaultExtension
        {
            // This matches the first filter of the export dialog.
            get { return ".csv"; }
        }

        /// <summary>
        /// Read accepts the column line only when it equals these names joined by the separator, so
        /// changing them changes which files import.
        /// </summary>
        private static readonly string[] Columns = { "Timestamp", "Measurement", "Flags", "Period" };
        private const string EnergyMark = "Energy";

        /// <summary>
        /// Because the separator comes from the extension, a CSV file renamed to .txt splits on
        /// tabs, each line stays one field and it fails the header or field-count checks.
        /// </summary>
        internal static char SeparatorFor(string filename)
        {
            return Header.IsCsvFilename(filename) ? ',' : '\t';
        }

        internal static void WriteColumns(TextWriter writer, char separator)
        {
            writer.WriteLine(string.Join(separator, Columns));
        }

        /// <summary>
        /// A quad record adds its X and Y.
        /// </summary>
        internal static void WriteRecord(TextWriter writer, char separator, DataRecordSingle record, string mark = null)
        {
            var fields = new List<string>();
            // The mark shifts every field right by one; ParseRecord undoes this with its offset of
            // 1.
            if (mark != null)
            {
                fields.Add(mark);
            }
            fields.Add(Seconds(record.Timestamp));
            // "R" round-trips the double exactly, and the invariant culture keeps a decimal point
            // that cannot clash with the CSV comma.
            fields.Add(record.Measurement.ToString("R", CultureInfo.InvariantCulture));
            // At least four hex digits after 0x: OverRange with OverTemp (1 | 4) becomes "0x0005".
            // ParseRecord rejects flags without the 0x.
            fields.Add("0x" + ((uint)record.Flags).ToString("X4"));
            fields.Add(record.Period.ToString(CultureInfo.InvariantCulture));
            // A quad record has six fields instead of four; ParseRecord picks the record type from
            // that count.
            if (record is DataRecordQuad quad)
            {
                fields.Add(quad.X.ToString("R", CultureInfo.InvariantCulture));
                fields.Add(quad.Y.ToString("R", CultureInfo.InvariantCulture));
            }
            writer.WriteLine(string.Join(separator, fields));
        }

        /// <summary>
        /// Writes the buffer, or only its samples inside the header's selection; an IO failure
        /// becomes an ImportExport.Exception.
        /// </summary>
        internal static void Write(string filename, CaptureBuffer buffer, bool selectionOnly)
        {
            char separator = SeparatorFor(filename);
            Header header = buffer.Header;
            try
            {
                // The StreamWriter replaces any existing file.
                using (var writer = new StreamWriter(filename))
                {
                    // Without units no Units line is written, and Read then never calls SetUnits.
                    if (buffer.Units != null)
                    {
                        writer.WriteLine(string.Join(separator, "Units", buffer.Units.PhysicalUnits, buffer.Units.AreaCorrection));
                    }
                    writer.WriteLine(string.Join(separator, "Pyro", buffer.Sensor_IsPyro));
                    BufferBounds b = header.BufferBounds;
                    // The selection line is written even when the bounds are not initialized.
                    writer.WriteLine(string.Join(separator, "Selection", Seconds(b.First), Seconds(b.Last),
                        b.Lower.ToString("R", CultureInfo.InvariantCulture), b.Upper.ToString("R", CultureInfo.InvariantCulture)));
                    if (header.BufferPosition != null)
                    {
                        writer.WriteLine(string.Join(separator, "Tracker", Seconds(header.BufferPosition.X),
                            header.BufferPosition.Y.ToString("R", CultureInfo.InvariantCulture)));
                    }
                    WriteColumns(writer, separator);
                    // selectionOnly narrows the samples only when the bounds are initialized;
                    // otherwise the whole buffer is written.
                    foreach (DataRecordSingle record in selectionOnly && b.IsInitialized ? buffer.Slice(b) : buffer)
                    {
                        WriteRecord(writer, separator, record);
                    }
                    // Energy records are written in full, even for a selection.
                    foreach (DataRecordSingle record in buffer.EnergyRecords.Data)
                    {
                        WriteRecord(writer, separator, record, EnergyMark);
                    }
                }
            }
            catch (System.Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only IO and access failures are wrapped, with the file name added; any other
                // exception passes through unchanged.
                throw new Exception(string.Format("Cannot write {0}: {1}", filename, e.Message));
            }
        }

        /// <summary>
        /// Reads a buffer file; throws ImportExport.Exception when it is not one.
        /// </summary>
        internal static CaptureBuffer Read(string filename)
        {
            char separator = SeparatorFor(filename);
            var buffer = new CaptureBuffer();
            bool inRecords = false;
            int lineNumber = 0;
            // Failures to open the file happen outside the per-line try and propagate unchanged.
            foreach (string line in File.ReadLines(filename))
            {
                lineNumber++;
                string[] f = line.Split(separator);
                try
                {
                    // After the column line every line must be a record; an empty line has one
                    // field and fails the field count.
                    if (inRecords && f[0] == EnergyMark)
                    {
                        buffer.AddEnergyRecord(ParseRecord(f, 1));
                    }
                    else if (inRecords)
                    {
                        buffer.Add(ParseRecord(f, 0));
                    }
                    else if (line == string.Join(separator, Columns))
                    {
                        // Header lines are recognized only before this point; a Units line after
                        // it would be parsed as a record and rejected.
                        inRecords = true;
                    }
                    else if (f[0] == "Units")
                    {
                        // An unknown unit name makes Enum.Parse throw ArgumentException, which is
                        // reported as not a buffer file.
                        buffer.SetUnits(new Units((PhysicalUnits)Enum.Parse(typeof(PhysicalUnits), f[1]), bool.Parse(f[2])));
                    }
                    else if (f[0] == "Pyro")
                    {
                        buffer.Sensor_IsPyro = bool.Parse(f[1]);
                    }
                    else if (f[0] == "Selection")
                    {
                        buffer.Header.BufferBounds.Set(Time(f[1]), Time(f[2]),
                            double.Parse(f[3], CultureInfo.InvariantCulture), double.Parse(f[4], CultureInfo.InvariantCulture));
                    }
                    else if (f[0] == "Tracker")
                    {
                        buffer.Header.BufferPosition = new BufferPosition
                        {
                            X = Time(f[1]),
                            Y = double.Parse(f[2], CultureInfo.InvariantCulture),
                        };
                    }
                    else
                    {
                        // Any other line before the column line rejects the file; a data log
                        // passes because its first line is the column line.
                        throw new FormatException("unknown header line");
                    }
                }
                catch (System.Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    // lineNumber counts from 1, so the message points at the offending line.
                    throw new Exception(string.Format("{0}, line {1}: not a capture buffer file ({2})", filename, lineNumber, e.Message));
                }
            }
            // This also catches an empty file.
            if (!inRecords)
            {
                throw new Exception(string.Format("{0}: not a capture buffer file (no column line)", filename));
            }
            // A buffer just read names its file and has nothing unsaved.
            buffer.Filename = filename;
            buffer.HasUnsavedData = false;
            return buffer;
        }

        private static string Seconds(DateTime time)
        {
            return time.ToSeconds().ToString("R", CultureInfo.InvariantCulture);
        }

        private static DateTime Time(string seconds)
        {
            return double.Parse(seconds, CultureInfo.InvariantCulture).FromSeconds();
        }

        private static DataRecordSingle ParseRecord(string[] f, int i)
        {
            // With i = 0 a record needs 4 or 6 fields; with the Energy mark (i = 1) it needs 5 or
            // 7.
            if (f.Length != i + 4 && f.Length != i + 6)
            {
                throw new FormatException("wrong number of fields");
            }
            DateTime timestamp = Time(f[i]);
            double measurement = double.Parse(f[i + 1], CultureInfo.InvariantCulture);
            // The check is ordinal, so "0X" is rejected.
            if (!f[i + 2].StartsWith("0x", StringComparison.Ordinal))
            {
                throw new FormatException("flags are not hex");
            }
            // AllowHexSpecifier takes no prefix, hence the Substring; a value beyond uint range
            // throws OverflowException, which Read reports as not a buffer file.
            var flags = (MeasurementFlags)uint.Parse(f[i + 2].Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            uint period = uint.Parse(f[i + 3], CultureInfo.InvariantCulture);
            if (f.Length == i + 6)
            {
                return new DataRecordQuad(timestamp, measurement, flags, period,
                    double.Parse(f[i + 4], CultureInfo.InvariantCulture), double.Parse(f[i + 5], CultureInfo.InvariantCulture));
            }
            return new DataRecordSingle(timestamp, measurement, flags, period);
        }
    }
}
