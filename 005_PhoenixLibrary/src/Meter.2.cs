using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter's acquisition side: the acquisition thread, polling mode and record decoding.
    /// </summary>
    public partial class Meter
    {
        public DataAcquisitionThread DataAcquisitionThread
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsRunning
        {
            get { throw new NotImplementedException(); }
        }

        public bool DAQ_Thread_WasTerminated
        {
            get { throw new NotImplementedException(); }
        }

        public double EstimatedSampleRate_Hz
        {
            get { throw new NotImplementedException(); }
        }

        public CaptureBuffer CaptureBuffer
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Turns a polled record (PollingData.DataRecord) into a sample, or null when it holds none.
        /// </summary>
        public DataRecordSingle DecodePollingRecord(object dataRecord)
        {
            throw new NotImplementedException();
        }

        public void SetPollingMode()
        {
            throw new NotImplementedException();
        }

        public double EstimateSampleRate(uint decimation, uint averaging)
        {
            throw new NotImplementedException();
        }
    }
}
