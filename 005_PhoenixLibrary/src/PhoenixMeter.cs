using System;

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
        }

        public Meter Meter { get; private set; }
        public ErrorLogger ErrorLogger { get; private set; }
        public Statistics Statistics { get; private set; }
        public Computations Computations { get; private set; }
        public DataLogger DataLogger { get; private set; }

        /// <summary>
        /// Raised from the thread that notices the change.
        /// </summary>
        public event EventHandler<MeterStatus> MeterStatusChanged;

        public bool IsOpen
        {
            get { throw new NotImplementedException(); }
        }

        public Sensor SelectedSensor
        {
            get { throw new NotImplementedException(); }
        }

        public SensorType SelectedSensorType
        {
            get { throw new NotImplementedException(); }
        }

        public OperatingMode OperatingMode
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Opens the channel and reads the meter's identity, sensor and settings; throws when no
        /// meter answers.
        /// </summary>
        public void Open(Channel_SerialPort channel)
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }
    }
}
