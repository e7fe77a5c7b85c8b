using System;
using System.Globalization;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// The flags of a sample.
    /// </summary>
    [Flags]
    public enum MeasurementFlags : uint
    {
        None = 0,
        OverRange = 0x0001,
        UnderRange = 0x0002,
        OverTemp = 0x0004,
        MissingSamples = 0x0008,
        Condition = 0x0010,
        Aux2 = 0x0040,
        Trigger_Or_Sample = 0x0080,
        Energy_Boundary = 0x0100,
        SearchMode = 0x3000,
    }

    /// <summary>
    /// Base of the data records, with the switches that apply to all of them.
    /// </summary>
    public class DataRecordBase
    {
        /// <summary>
        /// Keeps each record's bytes as the meter sent them.
        /// </summary>
        public static bool RetainBinary { get; set; }

        /// <summary>
        /// Uses the meter's sequence id as the timestamp.
        /// </summary>
        public static bool TimestampsAreSeqId { get; set; }

        /// <summary>
        /// Flags ORed into every record, to try the program's reactions.
        /// </summary>
        public static MeasurementFlags FakeFlags { get; set; }

        /// <summary>
        /// The record as the meter sent it; the acquisition keeps it only when RetainBinary is set.
        /// </summary>
        internal byte[] Binary { get; set; }

        /// <summary>
        /// The kept bytes, or else the record's fields, as hex.
        /// </summary>
        public string ToString_AsHex()
        {
            return Binary != null ? BitConverter.ToString(Binary).Replace('-', ' ') : FieldsAsHex();
        }

        protected virtual string FieldsAsHex()
        {
            return "";
        }
    }

    /// <summary>
    /// One sample.
    /// </summary>
    public class DataRecordSingle : DataRecordBase
    {
        public DataRecordSingle(DateTime timestamp, double measurement, MeasurementFlags flags, uint period)
        {
            Timestamp = timestamp;
            Measurement = measurement;
            Flags = flags | FakeFlags;
            Period = period;
        }

        public DataRecordSingle(DataRecordSingle other)
            : this(other.Timestamp, other.Measurement, other.Flags, other.Period)
        {
        }

        public DateTime Timestamp { get; private set; }
        public double Measurement { get; set; }
        public MeasurementFlags Flags { get; private set; }

        /// <summary>
        /// Microseconds since the previous pulse.
        /// </summary>
        public uint Period { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.000000} s {1:G6} Flags 0x{2:X4} Period {3} us",
                Timestamp.ToSeconds(), Measurement, (uint)Flags, Period);
        }

        protected override string FieldsAsHex()
        {
            return string.Format("{0:X16} {1:X16} {2:X8} {3:X8}",
                Timestamp.Ticks, BitConverter.DoubleToInt64Bits(Measurement), (uint)Flags, Period);
        }
    }

    /// <summary>
    /// A sample of a quadrant sensor, with the beam position.
    /// </summary>
    public class DataRecordQuad : DataRecordSingle
    {
        public DataRecordQuad(DateTime timestamp, double measurement, MeasurementFlags flags, uint period, double x, double y)
            : base(timestamp, measurement, flags, period)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }
}
