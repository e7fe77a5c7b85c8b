using System;
using System.IO;
using PhoenixLibrary.ImportExport;
using SharedLibrary;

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
        public static object[] Options { get; } = { "Automatically rename", "Overwrite", "Append" };
    }

    /// <summary>
    /// Writes the samples of a run to a file while it runs. The acquisition calls Open at the
    /// start of a run with logging enabled, Log for each sample, and Close at its end; Log and
    /// Close may come from another thread than Open.
    /// </summary>
    public class DataLogger
    {
        private readonly object sync = new object();
        private TextWriter writer;

        // The group of samples that one logged line stands for.
        private DataRecordSingle groupFirst;
        private int groupCount;
        private double groupSum;
        private MeasurementFlags groupFlags;

        public DataLogger()
        {
            SampleCount = 10;
            SampleInterval = 1.0;
            TimeScale = TimeScale.Seconds;
        }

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
        /// The file being written: Destination, or the unique name chosen beside it.
        /// </summary>
        internal string Filename { get; private set; }

        /// <summary>
        /// All the properties above as one string.
        /// </summary>
        public string Settings
        {
            get
            {
                return KeyValueSettings.Join(("Destination", Destination), ("SampleCount", SampleCount), ("SampleInterval", SampleInterval),
                    ("TimeScale", TimeScale), ("FileNameCollisionRemedy", FileNameCollisionRemedy), ("ReductionType", ReductionType),
                    ("FileFormat", FileFormat), ("SkippedSampleAction", SkippedSampleAction), ("LoggingEnabled", LoggingEnabled));
            }
            set
            {
                KeyValueSettings.Apply(value, v =>
                {
                    var destination = v.Get("Destination", Destination);
                    var sampleCount = v.Get("SampleCount", SampleCount);
                    var sampleInterval = v.Get("SampleInterval", SampleInterval);
                    var timeScale = v.Get("TimeScale", TimeScale);
                    var remedy = v.Get("FileNameCollisionRemedy", FileNameCollisionRemedy);
                    var reductionType = v.Get("ReductionType", ReductionType);
                    var fileFormat = v.Get("FileFormat", FileFormat);
                    var skippedSampleAction = v.Get("SkippedSampleAction", SkippedSampleAction);
                    LoggingEnabled = v.Get("LoggingEnabled", LoggingEnabled);
                    Destination = destination;
                    SampleCount = sampleCount;
                    SampleInterval = sampleInterval;
                    TimeScale = timeScale;
                    FileNameCollisionRemedy = remedy;
                    ReductionType = reductionType;
                    FileFormat = fileFormat;
                    SkippedSampleAction = skippedSampleAction;
                });
            }
        }

        /// <summary>
        /// Creates the log file and writes its column line. An existing file is renamed around,
        /// overwritten or appended to, as FileNameCollisionRemedy says. Throws when the file
        /// cannot be created.
        /// </summary>
        internal void Open()
        {
            lock (sync)
            {
                Close();
                Filename = Destination;
                bool append = false;
                if (File.Exists(Filename))
                {
                    if (FileNameCollisionRemedy == DestinationCollisionRemedy.Automatically)
                    {
                        Filename = DestinationPathname.GenerateUniqueFilename(Filename);
                    }
                    append = FileNameCollisionRemedy == DestinationCollisionRemedy.Append;
                }
                writer = new StreamWriter(Filename, append);
                if (!append || new FileInfo(Filename).Length == 0)
                {
                    ImporterExporter.WriteColumns(writer, Separator);
                }
            }
        }

        /// <summary>
        /// Logs the sample, or takes it into the group of samples the next logged line stands for.
        /// </summary>
        internal void Log(DataRecordSingle record)
        {
            lock (sync)
            {
                if (writer == null)
                {
                    return;
                }
                if (ReductionType == ReductionType.None)
                {
                    ImporterExporter.WriteRecord(writer, Separator, record);
                    return;
                }
                bool startsGroup = groupFirst == null
                    || (ReductionType == ReductionType.Skip ? groupCount >= SampleCount
                        : (record.Timestamp - groupFirst.Timestamp).TotalSeconds >= SampleIntervalSeconds);
                if (startsGroup)
                {
                    WriteAverage();
                    groupFirst = record;
                    groupCount = 0;
                    groupSum = 0;
                    groupFlags = MeasurementFlags.None;
                    if (SkippedSampleAction == SkippedSampleAction.Discard)
                    {
                        ImporterExporter.WriteRecord(writer, Separator, record);
                    }
                }
                groupCount++;
                groupSum += record.Measurement;
                groupFlags |= record.Flags;
            }
        }

        /// <summary>
        /// Writes what is left of an averaged group and closes the file.
        /// </summary>
        internal void Close()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    WriteAverage();
                    writer.Dispose();
                    writer = null;
                }
                groupFirst = null;
            }
        }

        private char Separator
        {
            get { return FileFormat == FileFormat.Csv ? ',' : '\t'; }
        }

        private double SampleIntervalSeconds
        {
            get
            {
                double[] seconds = { 1e-6, 1e-3, 1, 60, 3600, 86400 };
                return SampleInterval * seconds[(int)TimeScale];
            }
        }

        // An averaged group is logged once complete, with the time of its first sample, the mean
        // of its samples and the flags of them all.
        private void WriteAverage()
        {
            if (groupFirst != null && SkippedSampleAction == SkippedSampleAction.Average)
            {
                ImporterExporter.WriteRecord(writer, Separator,
                    new DataRecordSingle(groupFirst.Timestamp, groupSum / groupCount, groupFlags, groupFirst.Period));
            }
        }
    }
}
