using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// What the system knows of a serial port's USB device.
    /// </summary>
    public static class Win32Wrapper
    {
        public static ComPortInfo GetUsbComPortProperties(string portName)
        {
            throw new NotImplementedException();
        }
    }
}
