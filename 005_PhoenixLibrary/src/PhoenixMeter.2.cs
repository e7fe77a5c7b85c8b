using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Acquisition: the capture and preview buffers, the polling thread, start and stop.
    /// </summary>
    public partial class PhoenixMeter
    {
        public CaptureBuffer CaptureBuffer { get; private set; }
        public PreviewBufferController PreviewBufferController { get; private set; }
        public PollingThread PollingThread { get; private set; }

        /// <summary>
        /// Raised on the acquisition thread for each change of its state.
        /// </summary>
        public event EventHandler<DAQ_StateEventArgs> DAQ_StateChanged;

        /// <summary>
        /// Raised on the polling thread with each polled measurement.
        /// </summary>
        public event Action<PollingData> MeasurementUpdate;

        /// <summary>
        /// Called by the constructor; must not throw.
        /// </summary>
        private void CreateAcquisitionParts()
        {
            CaptureBuffer = new CaptureBuffer();
            PreviewBufferController = new PreviewBufferController();
            PollingThread = new PollingThread();
        }

        public void PrepareToStart()
        {
            throw new NotImplementedException();
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Stop()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stops everything at the program's end; saveSettings runs first.
        /// </summary>
        public void Shutdown(Action saveSettings)
        {
            throw new NotImplementedException();
        }

        public void InitializeBuffers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Zeroes the meter and waits; true on timeout.
        /// </summary>
        public bool ZeroMeter()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Waits for a zeroing the meter started itself; true on timeout.
        /// </summary>
        public bool WaitZeroMeter()
        {
            throw new NotImplementedException();
        }

        public void DataLogging_Enabled(bool enabled)
        {
            throw new NotImplementedException();
        }
    }
}
