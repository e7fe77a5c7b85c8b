using System;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// Finds the pulses in a selection and measures them.
    /// </summary>
    public class PulseAnalyzer
    {
        public PulseAnalyzer(PulseAnalysisOptions options)
        {
            Options = options;
        }

        public PulseAnalysisOptions Options { get; private set; }

        public PulseAnalysisResults Results
        {
            get { throw new NotImplementedException(); }
        }

        public event Action<PulseAnalyzer> AnalysisComplete;
    }

    public class PulseAnalysisResults
    {
        public PulseMeanValues Mean
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Rows for the overview grid.
        /// </summary>
        public System.Collections.IEnumerable OverviewDataView
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Rows for the results grid.
        /// </summary>
        public System.Collections.IEnumerable ResultsDataView
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<PulseProperties> Pulses
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The pulse at the time, or null.
        /// </summary>
        public PulseProperties FindPulse(DateTime time)
        {
            throw new NotImplementedException();
        }
    }

    public class PulseMeanValues
    {
        public double PeakPower { get; private set; }
        public double AveragePower { get; private set; }
    }

    /// <summary>
    /// One pulse's times and widths.
    /// </summary>
    public class PulseProperties
    {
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
        public DateTime StartTime { get; private set; }
        public DateTime StopTime { get; private set; }
        public DateTime PeakPowerTime { get; private set; }

        /// <summary>
        /// Joules.
        /// </summary>
        public double Total { get; private set; }
    }
}
