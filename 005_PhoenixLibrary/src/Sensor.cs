using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The sensor attached to the meter.
    /// </summary>
    public class Sensor
    {
        public SensorType SensorType { get; private set; }
        public string ModelName { get; private set; }
        public string SerialNumber { get; private set; }
        public string SensorTypeAndQualifier { get; private set; }
    }
}
