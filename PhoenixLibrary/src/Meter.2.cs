using System;
using System.Globalization;
using System.Text;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter's acquisition side: the acquisition thread, polling mode and record decoding.
    /// </summary>
    public partial class Meter
    {
        private volatile string pollingQuery = SCPI.Measure + "?";
        private double estimatedSampleRate;

        /// <summary>
        /// Set by PhoenixMeter, which owns it.
        /// </summary>
        public DataAcquisitionThread DataAcquisitionThread { get; internal set; }

        public bool IsRunning
        {
            get { return DataAcquisitionThread != null && DataAcquisitionThread.IsRunning; }
        }

        public bool DAQ_Thread_WasTerminated
        {
            get { return DataAcquisitionThread != null && DataAcquisitionThread.WasTerminated; }
        }

        /// <summary>
        /// The last estimate of EstimateSampleRate.
        /// </summary>
        public double EstimatedSampleRate_Hz
        {
            get { return estimatedSampleRate; }
        }

        /// <summary>
        /// The same buffer as PhoenixMeter.CaptureBuffer.
        /// </summary>
        public CaptureBuffer CaptureBuffer { get; internal set; }

        /// <summary>
        /// What the polling thread asks for a measurement, as SetPollingMode chose it.
        /// </summary>
        internal string PollingQuery
        {
            get { return pollingQuery; }
        }

        /// <summary>
        /// Turns a polled record (PollingData.DataRecord) into a sample, or null when it holds none.
        /// A polled record carries no time of its own, so it is timed now.
        /// </summary>
        public DataRecordSingle DecodePollingRecord(object dataRecord)
        {
            var line = dataRecord as string;
            return line == null || SCPI.IsNA(line) ? null : DecodeRecord(line, DateTime.Now);
        }

        /// <summary>
        /// A record line of the layout in SCPI.2.cs, timed from the start of its run. The fields
        /// that follow period tell by their number whether the line has x,y and a sequence id.
        /// </summary>
        internal static DataRecordSingle DecodeRecord(string line, DateTime start)
        {
            string[] fields = line.Split(',');
            double time = double.Parse(fields[0], CultureInfo.InvariantCulture);
            double value = double.Parse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            var flags = (MeasurementFlags)FromDevice.Hex(fields[2]);
            uint period = uint.Parse(fields[3], CultureInfo.InvariantCulture);
            bool hasSequenceId = fields.Length % 2 == 1;
            DateTime timestamp = hasSequenceId && DataRecordBase.TimestampsAreSeqId
                ? Timestamper.FromSequenceId(start, ulong.Parse(fields[fields.Length - 1], CultureInfo.InvariantCulture))
                : start.AddTicks((long)(time * (TimeSpan.TicksPerMillisecond / 1000)));
            DataRecordSingle record = fields.Length >= 6
                ? new DataRecordQuad(timestamp, value, flags, period, double.Parse(fields[4], CultureInfo.InvariantCulture), double.Parse(fields[5], CultureInfo.InvariantCulture))
                : new DataRecordSingle(timestamp, value, flags, period);
            if (DataRecordBase.RetainBinary)
            {
                record.Binary = Encoding.ASCII.GetBytes(line);
            }
            return record;
        }

        /// <summary>
        /// In the energy modes a poll asks for the newest pulse not polled before, so that each
        /// pulse is shown once; otherwise for the newest sample.
        /// </summary>
        public void SetPollingMode()
        {
            pollingQuery = (OperatingMode_IsEnergy ? SCPI.MeasurePulse : SCPI.Measure) + "?";
        }

        /// <summary>
        /// The samples per second the meter gives with the selected channel and mode, keeping one
        /// sample of decimation (which only the 10 kHz sampling has) and averaging over averaging.
        /// </summary>
        public double EstimateSampleRate(uint decimation, uint averaging)
        {
            double rate = HighSpeedChannel_IsSelected && !OperatingMode_IsEnergy ? SCPI.HighSpeedRate_Hz / Math.Max(decimation, 1u) : SCPI.LowSpeedRate_Hz;
            estimatedSampleRate = rate / Math.Max(averaging, 1u);
            return estimatedSampleRate;
        }
    }
}
