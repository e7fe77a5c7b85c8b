using System;
using System.Collections.Generic;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Statistics of the samples, and counts of the flagged ones.
    /// </summary>
    public class Statistics
    {
        private SimpleFilter filter = new SimpleFilter();

        // Running mean and sum of squared deviations (Welford), steady over long runs.
        private double mean;
        private double squares;

        public Statistics()
        {
            Clear();
        }

        /// <summary>
        /// The latest sample; null until there is one.
        /// </summary>
        public double? Current
        {
            get { return filter.Current; }
        }

        /// <summary>
        /// The samples smoothed; NaN until there is one.
        /// </summary>
        public double Filtered
        {
            get { return filter.Filtered ?? double.NaN; }
        }

        /// <summary>
        /// Samples taken into the figures below (impossible ones are only counted).
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// NaN while Count is 0, as are Maximum, Mean and StandardDeviation.
        /// </summary>
        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public double Mean
        {
            get { return Count == 0 ? double.NaN : mean; }
        }

        /// <summary>
        /// The sample standard deviation; 0 for a single sample.
        /// </summary>
        public double StandardDeviation
        {
            get { return Count == 0 ? double.NaN : Count == 1 ? 0 : Math.Sqrt(squares / (Count - 1)); }
        }

        /// <summary>
        /// Samples with missing-sample or impossible flags.
        /// </summary>
        public int SevereErrors
        {
            get { return MissingSamples + Impossible; }
        }

        public int MissingSamples { get; private set; }

        /// <summary>
        /// Samples whose measurement is not a finite number.
        /// </summary>
        public int Impossible { get; private set; }

        public int OverTemp { get; private set; }
        public int OverRange { get; private set; }
        public int UnderRange { get; private set; }

        public void Add(DataRecordSingle record)
        {
            MeasurementFlags flags = record.Flags;
            OverTemp += (flags & MeasurementFlags.OverTemp) != 0 ? 1 : 0;
            OverRange += (flags & MeasurementFlags.OverRange) != 0 ? 1 : 0;
            UnderRange += (flags & MeasurementFlags.UnderRange) != 0 ? 1 : 0;
            MissingSamples += (flags & MeasurementFlags.MissingSamples) != 0 ? 1 : 0;

            double value = record.Measurement;
            if (!double.IsFinite(value))
            {
                Impossible++;
                return;
            }
            filter.Add(value);
            Count++;
            Minimum = Count == 1 ? value : Math.Min(Minimum, value);
            Maximum = Count == 1 ? value : Math.Max(Maximum, value);
            double delta = value - mean;
            mean += delta / Count;
            squares += delta * (value - mean);
        }

        public void AddRange(IEnumerable<DataRecordSingle> records)
        {
            foreach (DataRecordSingle record in records)
            {
                Add(record);
            }
        }

        /// <summary>
        /// Rebuilds from the whole buffer.
        /// </summary>
        public void Load(CaptureBuffer buffer)
        {
            Clear();
            AddRange(buffer);
        }

        public void Clear()
        {
            filter = new SimpleFilter();
            mean = squares = 0;
            Count = MissingSamples = Impossible = OverTemp = OverRange = UnderRange = 0;
            Minimum = Maximum = double.NaN;
        }
    }

    /// <summary>
    /// Why the program stopped an acquisition on its own.
    /// </summary>
    public enum FatalErrorCategory
    {
        MissingData,
        CorruptDataIntegrity,
    }
}
