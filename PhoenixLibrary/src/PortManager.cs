using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace PhoenixLibrary
{
    /// <summary>
    /// The serial ports of this machine, as of the last Refresh, in name order (COM2 before COM10),
    /// and the one last used.
    /// </summary>
    public class PortManager : IEnumerable<ComPortInfo>
    {
        private readonly Func<IEnumerable<ComPortInfo>> listPorts;
        private List<ComPortInfo> ports = new List<ComPortInfo>();

        public PortManager()
            : this(() => SerialPort.GetPortNames().Select(Win32Wrapper.GetUsbComPortProperties))
        {
        }

        internal PortManager(Func<IEnumerable<ComPortInfo>> listPorts)
        {
            this.listPorts = listPorts;
        }

        public string SelectedPortName { get; set; }

        public int Count
        {
            get { return ports.Count; }
        }

        public ComPortInfo this[int index]
        {
            get { return ports[index]; }
        }

        public ComPortInfo this[string portName]
        {
            get { return ports.First(port => SameName(port.PortName, portName)); }
        }

        public void Refresh()
        {
            ports = listPorts().OrderBy(port => NamePrefix(port.PortName), StringComparer.OrdinalIgnoreCase)
                               .ThenBy(port => NameNumber(port.PortName)).ToList();
        }

        public bool HasPortName(string portName)
        {
            return ports.Any(port => SameName(port.PortName, portName));
        }

        /// <summary>
        /// The last port, in name order, whose device is on USB, as a meter is; the port named in
        /// exclude (the one that just failed) is passed over. Null when there is none.
        /// </summary>
        public string FindQualifiedCandidateName(string exclude)
        {
            Refresh();
            var candidate = ports.LastOrDefault(port => port.IsUsb && !SameName(port.PortName, exclude));
            return candidate == null ? null : candidate.PortName;
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string NamePrefix(string name)
        {
            return name.TrimEnd("0123456789".ToCharArray());
        }

        private static long NameNumber(string name)
        {
            long number;
            return long.TryParse(name.Substring(NamePrefix(name).Length), out number) ? number : -1;
        }

        public IEnumerator<ComPortInfo> GetEnumerator()
        {
            return ports.GetEnumerator();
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
        /// <summary>
        /// hardwareId is the device's instance id (USB\VID_xxxx&amp;PID_xxxx\serial), or null for a
        /// port that is not on USB.
        /// </summary>
        internal ComPortInfo(string portName, string hardwareId, string friendlyName)
        {
            PortName = portName;
            HardwareId = hardwareId;
            FriendlyName = friendlyName ?? portName;
        }

        public string PortName { get; private set; }
        public string HardwareId { get; private set; }
        public string FriendlyName { get; private set; }

        internal bool IsUsb
        {
            get { return HardwareId != null && HardwareId.StartsWith(@"USB\", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// True when a device path of an arrival or removal notice (\\?\USB#VID_...#serial#{class})
        /// names this port's device.
        /// </summary>
        public bool SameHardwareId(string devicePath)
        {
            if (HardwareId == null || devicePath == null)
            {
                return false;
            }
            string path = devicePath.StartsWith(@"\\?\", StringComparison.Ordinal) ? devicePath.Substring(4) : devicePath;
            int classStart = path.IndexOf("#{", StringComparison.Ordinal);
            if (classStart >= 0)
            {
                path = path.Substring(0, classStart);
            }
            return string.Equals(path.Replace('#', '\\'), HardwareId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The friendly name, as the port list shows it.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
