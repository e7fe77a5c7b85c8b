using System;
using System.Collections;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// The serial ports of this machine, and the one last used.
    /// </summary>
    public class PortManager : IEnumerable<ComPortInfo>
    {
        public PortManager()
        {
        }

        public string SelectedPortName { get; set; }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public ComPortInfo this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        public ComPortInfo this[string portName]
        {
            get { throw new NotImplementedException(); }
        }

        public void Refresh()
        {
            throw new NotImplementedException();
        }

        public bool HasPortName(string portName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A port that may hold a meter, other than the one named; null when there is none.
        /// </summary>
        public string FindQualifiedCandidateName(string exclude)
        {
            throw new NotImplementedException();
        }

        public IEnumerator<ComPortInfo> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One serial port: its name, and the hardware id and friendly name of the USB device behind it.
    /// </summary>
    public class ComPortInfo
    {
        public string PortName { get; private set; }

        public bool SameHardwareId(string devicePath)
        {
            throw new NotImplementedException();
        }
    }
}
