using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The unit of DataLogger.SampleInterval. The data logging window lists these in this order
    /// and casts its selected index to this type.
    /// </summary>
    public enum TimeScale
    {
        MicroSeconds,
        MilliSeconds,
        Seconds,
        Minutes,
        Hours,
        Days,
    }

    /// <summary>
    /// Which samples are logged: all, one per interval, or one out of every N.
    /// </summary>
    public enum ReductionType
    {
        None,
        Time,
        Skip,
    }

    /// <summary>
    /// What becomes of the samples that reduction leaves out.
    /// </summary>
    public enum SkippedSampleAction
    {
        Discard,
        Average,
    }

    public enum FileFormat
    {
        Csv,
        Tsv,
    }

    /// <summary>
    /// What to do when the log file exists. The order is that of FileNameCollisionRemedyOptions.
    /// </summary>
    public enum DestinationCollisionRemedy
    {
        Automatically,
        Overwrite,
        Append,
    }

    public static class FileNameCollisionRemedyOptions
    {
        /// <summary>
        /// The names of the DestinationCollisionRemedy values, in their order.
        /// </summary>
        public static object[] Options
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>
    /// Writes the samples of a run to a file while it runs.
    /// </summary>
    public class DataLogger
    {
        public string Destination { get; set; }

        /// <summary>
        /// Log one sample out of every N.
        /// </summary>
        public uint SampleCount { get; set; }

        /// <summary>
        /// In TimeScale units.
        /// </summary>
        public double SampleInterval { get; set; }

        public TimeScale TimeScale { get; set; }
        public DestinationCollisionRemedy FileNameCollisionRemedy { get; set; }
        public ReductionType ReductionType { get; set; }
        public FileFormat FileFormat { get; set; }
        public SkippedSampleAction SkippedSampleAction { get; set; }
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// All the properties above as one string.
        /// </summary>
        public string Settings
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }
}
