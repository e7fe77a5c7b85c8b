using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Where the histogram's span comes from: the meter's range, the data when last recomputed,
    /// or a minimum and maximum the user typed.
    /// </summary>
    public enum HistogramRange
    {
        CurrentRange,
        FromData,
        Explicit
    }

    /// <summary>
    /// What the histogram counts: a bin per slice of the span, and apart from them the samples
    /// over and under it and those flagged as following missed samples.
    /// </summary>
    public class HistogramCounts
    {
        public int[] Bins;
        public int Over;
        public int Under;
        public int Missed;
    }

    /// <summary>
    /// The histogram's settings, as HistogramSettings edits them and the user settings keep them,
    /// and the counting they govern.
    /// </summary>
    public class HistogramOptions
    {
        public static readonly int[] BinCounts = { 10, 20, 50, 100, 200 };
        private const string Version = "1";

        public int BinCount = 20;
        public HistogramRange Range = HistogramRange.CurrentRange;
        public double ExplicitMinimum;
        public double ExplicitMaximum;
        public double DataMinimum;
        public double DataMaximum;
        public bool ShowOver;
        public bool ShowUnder;
        public bool ShowMissed;
        public bool ExcludeNegative;

        public string Encode()
        {
            return string.Join(";", Version, BinCount, (int)Range,
                Real(ExplicitMinimum), Real(ExplicitMaximum), Real(DataMinimum), Real(DataMaximum),
                Flag(ShowOver), Flag(ShowUnder), Flag(ShowMissed), Flag(ExcludeNegative));
        }

        /// <summary>
        /// An empty, older or damaged setting leaves the options as they are.
        /// </summary>
        public void Decode(string settings)
        {
            string[] fields = (settings ?? "").Split(';');
            double[] reals = new double[4];
            int binCount, range;
            if (fields.Length != 11 || fields[0] != Version
                || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out binCount)
                || !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out range)
                || binCount < 1 || !Enum.IsDefined(typeof(HistogramRange), range)
                || Enumerable.Range(0, 4).Any(i => !double.TryParse(fields[3 + i], NumberStyles.Float, CultureInfo.InvariantCulture, out reals[i])))
            {
                return;
            }
            BinCount = binCount;
            Range = (HistogramRange)range;
            ExplicitMinimum = reals[0];
            ExplicitMaximum = reals[1];
            DataMinimum = reals[2];
            DataMaximum = reals[3];
            ShowOver = fields[7] == "1";
            ShowUnder = fields[8] == "1";
            ShowMissed = fields[9] == "1";
            ExcludeNegative = fields[10] == "1";
        }

        private static string Real(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// The span of the values that would be counted; none gives 0 to 0.
        /// </summary>
        public void SetDataRange(IEnumerable<DataRecordSingle> records)
        {
            var values = Counted(records).Select(record => record.Measurement).ToList();
            DataMinimum = values.Count == 0 ? 0 : values.Min();
            DataMaximum = values.Count == 0 ? 0 : values.Max();
        }

        /// <summary>
        /// The span the options choose, given the meter's present range.
        /// </summary>
        public void GetSpan(double currentRange, out double minimum, out double maximum)
        {
            switch (Range)
            {
                case HistogramRange.FromData:
                    minimum = DataMinimum;
                    maximum = DataMaximum;
                    break;
                case HistogramRange.Explicit:
                    minimum = ExplicitMinimum;
                    maximum = ExplicitMaximum;
                    break;
                default:
                    minimum = 0;
                    maximum = currentRange;
                    break;
            }
        }

        private IEnumerable<DataRecordSingle> Counted(IEnumerable<DataRecordSingle> records)
        {
            return ExcludeNegative ? records.Where(record => record.Measurement >= 0) : records;
        }

        /// <summary>
        /// Samples the meter flagged over or under range, or that fall outside the span, are
        /// counted apart; the maximum itself falls in the last bin. An empty span counts nothing.
        /// </summary>
        public HistogramCounts Count(IEnumerable<DataRecordSingle> records, double minimum, double maximum)
        {
            var counts = new HistogramCounts { Bins = new int[BinCount] };
            double width = (maximum - minimum) / BinCount;
            if (!(width > 0))
            {
                return counts;
            }
            foreach (var record in Counted(records))
            {
                if ((record.Flags & MeasurementFlags.MissingSamples) != 0)
                {
                    counts.Missed++;
                }
                double value = record.Measurement;
                if ((record.Flags & MeasurementFlags.OverRange) != 0 || value > maximum)
                {
                    counts.Over++;
                }
                else if ((record.Flags & MeasurementFlags.UnderRange) != 0 || value < minimum)
                {
                    counts.Under++;
                }
                else
                {
                    counts.Bins[Math.Min(BinCount - 1, (int)((value - minimum) / width))]++;
                }
            }
            return counts;
        }
    }
}
