using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PhoenixLibrary
{
    /// <summary>
    /// Acquisition: the capture and preview buffers, the polling thread, start and stop.
    /// </summary>
    public partial class PhoenixMeter
    {
        // Zeroing takes the meter a few seconds; this is when to give up.
        private const int ZeroTimeout = 30000;
        private const int ZeroPollInterval = 100;

        /// <summary>
        /// Keeps the newest Meter.Capacity samples; Meter.CaptureBuffer is the same buffer.
        /// </summary>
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
            CaptureBuffer = new CaptureBufferCircular(Meter.DefaultCapacity);
            Meter.CaptureBuffer = CaptureBuffer;
            PreviewBufferController = new PreviewBufferController(CaptureBuffer, Meter);
            PollingThread = new PollingThread(this);
            Meter.DataAcquisitionThread = new DataAcquisitionThread(this);
        }

        partial void OnOpened()
        {
            Meter.SetPollingMode();
            PollingThread.Start();
        }

        partial void OnClosing()
        {
            Meter.DataAcquisitionThread.Abort();
            PollingThread.Stop();
        }

        /// <summary>
        /// The preview follows the acquisition's state; then the program hears of it.
        /// </summary>
        internal void OnDAQ_StateChanged(DAQ_State state, double progress)
        {
            PreviewBufferController.OnDAQ_StateChanged(state, progress);
            DAQ_StateChanged?.Invoke(this, new DAQ_StateEventArgs(state, progress));
        }

        internal void OnMeasurementUpdate(PollingData data)
        {
            MeasurementUpdate?.Invoke(data);
        }

        /// <summary>
        /// Sizes the capture buffer to the meter's capacity and notes the sensor, units and sample
        /// rate the run's samples will have: the units the program selected, not an import's.
        /// </summary>
        public void PrepareToStart()
        {
            InitializeBuffers();
            CaptureBuffer.Sensor_IsPyro = Meter.Sensor_IsPyro;
            CaptureBuffer.SetUnits(Units.SelectedUnits);
            Meter.EstimateSampleRate(Meter.Decimation_Enabled ? Meter.DecimationRate : 1, 1);
            Timestamper.SamplePeriod = 1 / Meter.EstimatedSampleRate_Hz;
        }

        /// <summary>
        /// Starts a run with the meter's settings; DAQ_StateChanged follows with Begin. Throws
        /// when the meter refuses it.
        /// </summary>
        public void Start()
        {
            Meter.DataAcquisitionThread.Start();
        }

        /// <summary>
        /// Asks the run to end; DAQ_StateChanged tells End when it has.
        /// </summary>
        public void Stop()
        {
            Meter.DataAcquisitionThread.Stop();
        }

        /// <summary>
        /// Stops everything at the program's end; saveSettings runs first.
        /// </summary>
        public void Shutdown(Action saveSettings)
        {
            saveSettings();
            // Through the meter: a program that is ending hears of no disconnection.
            Meter.Close();
            // The acquisition may still be on its way out; the log is complete in any case.
            DataLogger.Close();
        }

        /// <summary>
        /// Sizes the capture buffer to the meter's capacity and empties the preview, which takes
        /// the capture buffer's units at its next update.
        /// </summary>
        public void InitializeBuffers()
        {
            ((CaptureBufferCircular)CaptureBuffer).SetCapacity(Meter.Capacity);
            PreviewBufferController.Clear();
        }

        /// <summary>
        /// Zeroes the meter and waits; true on timeout.
        /// </summary>
        public bool ZeroMeter()
        {
            try
            {
                Meter.Command(SCPI.Zero);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException || e is MeterException)
            {
                return true;
            }
            return WaitZeroMeter();
        }

        /// <summary>
        /// Waits for a zeroing the meter started itself; true on timeout. The meter may change its
        /// ranges while zeroing, so its settings are read again after.
        /// </summary>
        public bool WaitZeroMeter()
        {
            var watch = Stopwatch.StartNew();
            try
            {
                while (Meter.Query(SCPI.Zero + "?", true).Trim() == "1")
                {
                    if (watch.ElapsedMilliseconds > ZeroTimeout)
                    {
                        return true;
                    }
                    Thread.Sleep(ZeroPollInterval);
                }
                Meter.ReadSensorAndSettings();
                return false;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException || e is MeterException)
            {
                // A meter that stops answering has not finished zeroing either.
                return true;
            }
        }

        /// <summary>
        /// Turns logging on or off, for the next run and the one under way. Logging stays off
        /// when the log cannot be opened.
        /// </summary>
        public void DataLogging_Enabled(bool enabled)
        {
            DataLogger.LoggingEnabled = enabled;
            try
            {
                Meter.DataAcquisitionThread.SetLogging(enabled);
            }
            catch (Exception e)
            {
                DataLogger.LoggingEnabled = false;
                ErrorLogger.ReportError("Cannot open the data log: {0}", e.Message);
            }
        }
    }
}
