using System;
using System.IO;
using Microsoft.Win32;

namespace PhoenixLibrary
{
    /// <summary>
    /// What the system knows of a serial port's USB device: on Windows from the device registry, on
    /// Linux from /sys.
    /// </summary>
    public static class Win32Wrapper
    {
        private const string UsbDevicesKey = @"SYSTEM\CurrentControlSet\Enum\USB";

        public static ComPortInfo GetUsbComPortProperties(string portName)
        {
            if (OperatingSystem.IsWindows())
            {
                return FromRegistry(portName);
            }
            if (OperatingSystem.IsLinux())
            {
                return FromSys(portName);
            }
            return new ComPortInfo(portName, null, null);
        }

        /// <summary>
        /// Finds the USB device whose "Device Parameters" name the port.
        /// </summary>
        private static ComPortInfo FromRegistry(string portName)
        {
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(UsbDevicesKey))
            {
                if (usb != null)
                {
                    foreach (string device in usb.GetSubKeyNames())
                    {
                        using (RegistryKey deviceKey = usb.OpenSubKey(device))
                        {
                            foreach (string instance in deviceKey.GetSubKeyNames())
                            {
                                using (RegistryKey instanceKey = deviceKey.OpenSubKey(instance))
                                using (RegistryKey parameters = instanceKey.OpenSubKey("Device Parameters"))
                                {
                                    if (parameters != null && string.Equals(parameters.GetValue("PortName") as string, portName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string friendlyName = instanceKey.GetValue("FriendlyName") as string;
                                        return new ComPortInfo(portName, @"USB\" + device + @"\" + instance, friendlyName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return new ComPortInfo(portName, null, null);
        }

        /// <summary>
        /// Walks up from the tty's device to the USB device that holds its vendor and product ids.
        /// </summary>
        private static ComPortInfo FromSys(string portName)
        {
            string deviceLink = Path.Combine("/sys/class/tty", Path.GetFileName(portName), "device");
            if (Directory.Exists(deviceLink))
            {
                var directory = new DirectoryInfo(deviceLink).ResolveLinkTarget(true) as DirectoryInfo;
                for (; directory != null; directory = directory.Parent)
                {
                    string vendor = Read(directory, "idVendor");
                    if (vendor != null)
                    {
                        string hardwareId = string.Format(@"USB\VID_{0}&PID_{1}\{2}", vendor, Read(directory, "idProduct"), Read(directory, "serial")).ToUpperInvariant();
                        string product = Read(directory, "product");
                        return new ComPortInfo(portName, hardwareId, product == null ? null : string.Format("{0} ({1})", product, portName));
                    }
                }
            }
            return new ComPortInfo(portName, null, null);
        }

        private static string Read(DirectoryInfo directory, string name)
        {
            string path = Path.Combine(directory.FullName, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
