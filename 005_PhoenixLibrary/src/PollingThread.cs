using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Polls the meter while acquisition is stopped: measurements, sensor changes, faults and
    /// disconnection.
    /// </summary>
    public class PollingThread
    {
        public bool Polling_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Continuous update of the measurement panels.
        /// </summary>
        public bool Update_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public void Suspend()
        {
            throw new NotImplementedException();
        }

        public void Resume()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// One poll's result, passed by PhoenixMeter.MeasurementUpdate.
    /// </summary>
    public class PollingData
    {
        public bool HasSensor { get; private set; }
        public bool HasTemperature { get; private set; }

        /// <summary>
        /// As the meter answers it; may be "NA".
        /// </summary>
        public string SensorTemperature { get; private set; }

        /// <summary>
        /// The raw record, for Meter.DecodePollingRecord.
        /// </summary>
        public object DataRecord { get; private set; }
    }
}
