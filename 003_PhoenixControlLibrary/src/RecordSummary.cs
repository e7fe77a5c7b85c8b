using System;
using System.Collections.Generic;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Count, mean, extremes and standard deviation of the samples' measurements, as the
    /// statistics panel shows them.
    /// </summary>
    public class RecordSummary
    {
        public int Count { get; private set; }
        public double Mean { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }

        /// <summary>
        /// The sample standard deviation; 0 for fewer than two samples.
        /// </summary>
        public double StandardDeviation { get; private set; }

        public TimeSpan Duration { get; private set; }

        public RecordSummary(IEnumerable<DataRecordSingle> records)
        {
            double sum = 0, sumOfSquares = 0;
            DateTime first = DateTime.MinValue, last = DateTime.MinValue;
            foreach (var record in records)
            {
                double value = record.Measurement;
                if (Count == 0)
                {
                    Minimum = Maximum = value;
                    first = record.Timestamp;
                }
                Minimum = Math.Min(Minimum, value);
                Maximum = Math.Max(Maximum, value);
                last = record.Timestamp;
                sum += value;
                sumOfSquares += value * value;
                Count++;
            }
            if (Count > 0)
            {
                Mean = sum / Count;
                Duration = last - first;
            }
            if (Count > 1)
            {
                // Rounding can leave a tiny negative variance for equal samples.
                StandardDeviation = Math.Sqrt(Math.Max(0, (sumOfSquares - sum * Mean) / (Count - 1)));
            }
        }
    }
}
