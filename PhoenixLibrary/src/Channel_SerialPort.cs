using System;
using System.IO.Ports;
using System.Text;

namespace PhoenixLibrary
{
    /// <summary>
    /// The serial line to a meter: commands and answers, one per line.
    /// </summary>
    public class Channel_SerialPort
    {
        private SerialPort port;

        public Channel_SerialPort(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }

        internal bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Throws when the port does not exist or is in use.
        /// </summary>
        internal void Open()
        {
            var newPort = new SerialPort(PortName, 115200, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None,
                Encoding = Encoding.UTF8,
                NewLine = "\n",
                WriteTimeout = 2000,
            };
            newPort.Open();
            port = newPort;
            port.DiscardInBuffer();
        }

        internal void Close()
        {
            if (port != null)
            {
                port.Dispose();
                port = null;
            }
        }

        internal void WriteLine(string line)
        {
            port.WriteLine(line);
        }

        /// <summary>
        /// The next line, without its end; TimeoutException when none comes in time.
        /// </summary>
        internal string ReadLine(int timeoutMilliseconds)
        {
            port.ReadTimeout = timeoutMilliseconds;
            return port.ReadLine().TrimEnd('\r');
        }

        internal void DiscardInput()
        {
            port.DiscardInBuffer();
        }
    }
}
