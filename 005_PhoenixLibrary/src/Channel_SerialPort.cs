using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The serial line to a meter: commands and answers, one per line.
    /// </summary>
    public class Channel_SerialPort
    {
        public Channel_SerialPort(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }
    }
}
