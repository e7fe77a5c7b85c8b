using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Times the samples that carry a sequence id instead of a time (DataRecordBase.TimestampsAreSeqId):
    /// sample n lies n sample periods after the start of its run.
    /// </summary>
    public static class Timestamper
    {
        /// <summary>
        /// Seconds between samples; 0 until known. The acquisition may set it from the meter's
        /// sample rate at the start of a run.
        /// </summary>
        internal static double SamplePeriod { get; set; }

        /// <summary>
        /// Takes the sample period of the buffer just attached: the mean spacing of its samples.
        /// A buffer of fewer than two samples leaves it as it is.
        /// </summary>
        public static void SetSamplePeriod(CaptureBuffer buffer)
        {
            int n = buffer == null ? 0 : buffer.Count;
            if (n > 1)
            {
                SamplePeriod = (buffer.Last.Timestamp - buffer.First.Timestamp).TotalSeconds / (n - 1);
            }
        }

        internal static DateTime FromSequenceId(DateTime start, ulong sequenceId)
        {
            return start.AddTicks((long)(sequenceId * SamplePeriod * TimeSpan.TicksPerSecond));
        }
    }
}
