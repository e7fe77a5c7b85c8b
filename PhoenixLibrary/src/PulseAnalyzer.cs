using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Finds the pulses in a selection and measures them. A pulse starts where the samples rise
    /// through the lower threshold and ends where they fall back through it; it counts only if it
    /// reached the upper threshold in between. Pulses cut by the selection's ends are left out.
    /// Crossing times are interpolated between samples.
    /// </summary>
    public class PulseAnalyzer
    {
        public PulseAnalyzer(PulseAnalysisOptions options)
        {
            Options = options;
            Results = new PulseAnalysisResults(new List<PulseProperties>(), 0);
        }

        public PulseAnalysisOptions Options { get; private set; }

        public PulseAnalysisResults Results { get; private set; }

        public event Action<PulseAnalyzer> AnalysisComplete;

        /// <summary>
        /// Takes the selection's highest and lowest samples as the 100% level and the minimum,
        /// places the thresholds by the percents, and finds the pulses.
        /// </summary>
        internal void Analyze(IEnumerable<DataRecordSingle> selection)
        {
            DataRecordSingle[] s = selection.Where(r => double.IsFinite(r.Measurement)).ToArray();
            var pulses = new List<PulseProperties>();
            if (s.Length > 0)
            {
                Options.MinimumThreshold = s.Min(r => r.Measurement);
                Options.MaximumThreshold = s.Max(r => r.Measurement);
            }
            double lower = Options.LowerThreshold, middle = Options.MiddleThreshold, upper = Options.UpperThreshold;
            double baseline = Options.EnergyBaseline;

            int start = -1;
            DateTime riseStart = default, riseStop = default, middleStart = default, fallStart = default, middleStop = default;
            bool reachedUpper = false, passedMiddle = false;
            for (int i = 1; i < s.Length; i++)
            {
                double a = s[i - 1].Measurement, b = s[i].Measurement;
                if (start < 0)
                {
                    if (a < lower && b >= lower)
                    {
                        start = i;
                        riseStart = Cross(s[i - 1], s[i], lower);
                        reachedUpper = passedMiddle = false;
                    }
                    else
                    {
                        continue;
                    }
                }
                if (!passedMiddle && a < middle && b >= middle)
                {
                    passedMiddle = true;
                    middleStart = Cross(s[i - 1], s[i], middle);
                }
                if (!reachedUpper && a < upper && b >= upper)
                {
                    reachedUpper = true;
                    riseStop = Cross(s[i - 1], s[i], upper);
                }
                // The last fall through upper and middle before the pulse ends are the ones kept.
                if (a >= upper && b < upper)
                {
                    fallStart = Cross(s[i - 1], s[i], upper);
                }
                if (a >= middle && b < middle)
                {
                    middleStop = Cross(s[i - 1], s[i], middle);
                }
                if (a >= lower && b < lower)
                {
                    if (reachedUpper)
                    {
                        DateTime fallStop = Cross(s[i - 1], s[i], lower);
                        pulses.Add(new PulseProperties(pulses.Count + 1, riseStart, riseStop, fallStart, fallStop, middleStart, middleStop,
                            Energy(s, start, i, riseStart, fallStop, lower, baseline)));
                    }
                    start = -1;
                }
            }
            Results = new PulseAnalysisResults(pulses, s.Length == 0 ? 0 : s.Average(r => r.Measurement));
            AnalysisComplete?.Invoke(this);
        }

        private static DateTime Cross(DataRecordSingle a, DataRecordSingle b, double level)
        {
            double fraction = (level - a.Measurement) / (b.Measurement - a.Measurement);
            return a.Timestamp.AddTicks((long)((b.Timestamp - a.Timestamp).Ticks * fraction));
        }

        // The area above the baseline from the rise through lower to the fall through it: the
        // samples start..end-1 and the two part intervals at the crossings, by trapezoids.
        private static PulseEnergy Energy(DataRecordSingle[] s, int start, int end, DateTime from, DateTime to, double lower, double baseline)
        {
            var points = new List<(DateTime Time, double Level)> { (from, lower) };
            points.AddRange(s.Skip(start).Take(end - start).Select(r => (r.Timestamp, r.Measurement)));
            points.Add((to, lower));
            double total = 0;
            for (int i = 1; i < points.Count; i++)
            {
                total += (points[i].Time - points[i - 1].Time).TotalSeconds * ((points[i].Level + points[i - 1].Level) / 2 - baseline);
            }
            DataRecordSingle peak = s.Skip(start).Take(end - start).OrderByDescending(r => r.Measurement).First();
            return new PulseEnergy(from, to, peak.Timestamp, peak.Measurement, total);
        }
    }

    public class PulseAnalysisResults
    {
        private readonly List<PulseProperties> pulses;

        internal PulseAnalysisResults(List<PulseProperties> pulses, double averagePower)
        {
            this.pulses = pulses;
            Mean = new PulseMeanValues(pulses.Count == 0 ? 0 : pulses.Average(p => p.Energy.PeakPower), averagePower);
        }

        public PulseMeanValues Mean { get; private set; }

        /// <summary>
        /// Rows for the overview grid: one quantity each, with its value over the pulses.
        /// </summary>
        public System.Collections.IEnumerable OverviewDataView
        {
            get
            {
                var table = new DataTable("Overview");
                table.Columns.Add("Quantity", typeof(string));
                table.Columns.Add("Value", typeof(double));
                table.Rows.Add("Pulses", pulses.Count);
                table.Rows.Add("Mean Peak Power", Mean.PeakPower);
                table.Rows.Add("Average Power", Mean.AveragePower);
                if (pulses.Count > 0)
                {
                    table.Rows.Add("Mean Energy (J)", pulses.Average(p => p.Energy.Total));
                    table.Rows.Add("Mean Width (s)", pulses.Average(p => p.MiddleWidth));
                    table.Rows.Add("Mean Rise Time (s)", pulses.Average(p => (p.RiseStopTime - p.RiseStartTime).TotalSeconds));
                    table.Rows.Add("Mean Fall Time (s)", pulses.Average(p => (p.FallStopTime - p.FallStartTime).TotalSeconds));
                }
                return table.DefaultView;
            }
        }

        /// <summary>
        /// Rows for the results grid: one pulse each.
        /// </summary>
        public System.Collections.IEnumerable ResultsDataView
        {
            get
            {
                var table = new DataTable("Results");
                table.Columns.Add("Pulse", typeof(int));
                table.Columns.Add("Start (s)", typeof(double));
                table.Columns.Add("Rise Time (s)", typeof(double));
                table.Columns.Add("Fall Time (s)", typeof(double));
                table.Columns.Add("Width (s)", typeof(double));
                table.Columns.Add("Energy (J)", typeof(double));
                table.Columns.Add("Peak Power", typeof(double));
                foreach (PulseProperties p in pulses)
                {
                    table.Rows.Add(p.Index, p.RiseStartTime.ToSeconds(), (p.RiseStopTime - p.RiseStartTime).TotalSeconds,
                        (p.FallStopTime - p.FallStartTime).TotalSeconds, p.MiddleWidth, p.Energy.Total, p.Energy.PeakPower);
                }
                return table.DefaultView;
            }
        }

        public IEnumerable<PulseProperties> Pulses
        {
            get { return pulses; }
        }

        /// <summary>
        /// The pulse at the time, or null.
        /// </summary>
        public PulseProperties FindPulse(DateTime time)
        {
            return pulses.FirstOrDefault(p => p.RiseStartTime <= time && time <= p.FallStopTime);
        }
    }

    public class PulseMeanValues
    {
        internal PulseMeanValues(double peakPower, double averagePower)
        {
            PeakPower = peakPower;
            AveragePower = averagePower;
        }

        /// <summary>
        /// The mean of the pulses' highest samples.
        /// </summary>
        public double PeakPower { get; private set; }

        /// <summary>
        /// The mean of the selection's samples.
        /// </summary>
        public double AveragePower { get; private set; }
    }

    /// <summary>
    /// One pulse's times and widths. The rise runs from the lower to the upper threshold, the fall
    /// from the upper to the lower one, and the middle times are the crossings of the middle one.
    /// </summary>
    public class PulseProperties
    {
        internal PulseProperties(int index, DateTime riseStart, DateTime riseStop, DateTime fallStart, DateTime fallStop,
            DateTime middleStart, DateTime middleStop, PulseEnergy energy)
        {
            Index = index;
            RiseStartTime = riseStart;
            RiseStopTime = riseStop;
            FallStartTime = fallStart;
            FallStopTime = fallStop;
            MiddleStartTime = middleStart;
            MiddleStopTime = middleStop;
            MiddleWidth = (middleStop - middleStart).TotalSeconds;
            Energy = energy;
        }

        /// <summary>
        /// 1 for the first pulse of the selection.
        /// </summary>
        public int Index { get; private set; }
        public DateTime RiseStartTime { get; private set; }
        public DateTime RiseStopTime { get; private set; }
        public DateTime FallStartTime { get; private set; }
        public DateTime FallStopTime { get; private set; }
        public DateTime MiddleStartTime { get; private set; }
        public DateTime MiddleStopTime { get; private set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public double MiddleWidth { get; private set; }

        public PulseEnergy Energy { get; private set; }
    }

    public class PulseEnergy
    {
        internal PulseEnergy(DateTime start, DateTime stop, DateTime peakPowerTime, double peakPower, double total)
        {
            StartTime = start;
            StopTime = stop;
            PeakPowerTime = peakPowerTime;
            PeakPower = peakPower;
            Total = total;
        }

        public DateTime StartTime { get; private set; }
        public DateTime StopTime { get; private set; }
        public DateTime PeakPowerTime { get; private set; }

        /// <summary>
        /// The pulse's highest sample.
        /// </summary>
        public double PeakPower { get; private set; }

        /// <summary>
        /// Joules: the power above the energy baseline over the pulse.
        /// </summary>
        public double Total { get; private set; }
    }
}
