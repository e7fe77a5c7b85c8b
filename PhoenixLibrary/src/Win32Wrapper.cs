/*
 * Walks the registry's USB device tree, each device key and then each of its instance keys, and
 * reads the PortName under each instance's "Device Parameters". The first instance that names the
 * port supplies its registry path below the USB key and its FriendlyName. When none matches, or
 * the USB key cannot be opened, the port comes back with both left null.
 */
using System;
using Microsoft.Win32;

namespace PhoenixLibrary
{
    /// <summary>
    /// What the system knows of a serial port's USB device, from the device registry.
    /// </summary>
    public static class Win32Wrapper
    {
        private const string UsbDevicesKey = @"SYSTEM\CurrentControlSet\Enum\USB";

        /// <summary>
        /// Finds the USB device whose "Device Parameters" name the port.
        /// </summary>
        public static ComPortInfo GetUsbComPortProperties(string portName)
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
                                    // Instances without a "Device Parameters" subkey are skipped,
                                    // and the case-insensitive match lets "com3" find a device
                                    // registered as "COM3".
                                    if (parameters != null && string.Equals(parameters.GetValue("PortName") as string, portName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string friendlyName = instanceKey.GetValue("FriendlyName") as string;
                                        // A device key "D" with instance "I" gives the path
                                        // "USB\D\I".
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
    }
}
