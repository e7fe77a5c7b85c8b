using System;
using System.Threading;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter and all that works with it: its buffers, threads, statistics and loggers.
    /// </summary>
    public partial class PhoenixMeter
    {
        public PhoenixMeter()
        {
            Meter = new Meter();
            ErrorLogger = new ErrorLogger();
            Statistics = new Statistics();
            Computations = new Computations();
            DataLogger = new DataLogger();
            CreateAcquisitionParts();
            // The meter may also be closed directly (Meter.Close), so the threads stop on its signal.
            Meter.Closing += () => OnClosing();
        }

        public Meter Meter { get; private set; }
        public ErrorLogger ErrorLogger { get; private set; }
        public Statistics Statistics { get; private set; }
        public Computations Computations { get; private set; }
        public DataLogger DataLogger { get; private set; }

        /// <summary>
        /// Raised from the thread that notices the change. Disconnected comes once for each
        /// opening: when the meter is found gone or when Close closes it, whichever is first.
        /// </summary>
        public event EventHandler<MeterStatus> MeterStatusChanged;

        // 1 from an opening until its Disconnected is raised.
        private int connected;

        internal void OnMeterStatusChanged(MeterStatus status)
        {
            if (status != MeterStatus.Disconnected || Interlocked.Exchange(ref connected, 0) == 1)
            {
                MeterStatusChanged?.Invoke(this, status);
            }
        }

        /// <summary>
        /// After a meter is opened, e.g. to start polling.
        /// </summary>
        partial void OnOpened();

        /// <summary>
        /// Before the meter's channel closes, e.g. to stop the threads that use it.
        /// </summary>
        partial void OnClosing();

        public bool IsOpen
        {
            get { return Meter.IsOpen; }
        }

        /// <summary>
        /// The attached sensor; a sensor of type NoSensor when there is none.
        /// </summary>
        public Sensor SelectedSensor
        {
            get { return Meter.Sensor; }
        }

        public SensorType SelectedSensorType
        {
            get { return SelectedSensor.SensorType; }
        }

        public OperatingMode OperatingMode
        {
            get { return Meter.OperatingMode; }
            set { Meter.OperatingMode = value; }
        }

        /// <summary>
        /// Opens the channel and reads the meter's identity, sensor and settings; throws when the
        /// port cannot be opened or no meter answers.
        /// </summary>
        public void Open(Channel_SerialPort channel)
        {
            Meter.Open(channel);
            connected = 1;
            OnOpened();
        }

        /// <summary>
        /// Raises Disconnected, holding no lock, when it closes an open meter whose loss was not
        /// reported yet; closing a closed meter raises nothing.
        /// </summary>
        public void Close()
        {
            bool wasOpen = Meter.Channel != null;
            Meter.Close();
            if (wasOpen)
            {
                OnMeterStatusChanged(MeterStatus.Disconnected);
            }
        }
    }
}
