/*
 * Turns Windows device-change messages for serial port interfaces into Surprise events that carry
 * the device path. The Notifier constructor registers the window's handle for notifications about
 * the COM port interface class and hooks the window's message procedure. Each WM_DEVICECHANGE then
 * passes through WndProc, which reports arrivals and completed removals and ignores all other
 * messages. Unregister ends the registration, if it succeeded, and removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SharedLibrary.Dbt
{
    /// <summary>
    /// The device broadcast (WM_DEVICECHANGE) events that a Notifier reports.
    /// </summary>
    public static class Dbt
    {
        public enum EventType
        {
            Arrival,
            RemoveComplete,
        }
    }

    /// <summary>
    /// Tells a window when a serial (COM port) device arrives or is removed, e.g. a USB meter
    /// unplugged while in use. The window's handle must exist, so create it in OnSourceInitialized.
    /// </summary>
    public class Notifier
    {
        public delegate void DbtEvent(Dbt.EventType type, string devicePath);

        public event DbtEvent Surprise;

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        // The interface class of serial ports, which USB serial drivers also register.
        private static readonly Guid GUID_DEVINTERFACE_COMPORT = new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");
        // dbcc_name follows the size, type, reserved fields and the class Guid.
        private const int NameOffset = 12 + 16;

        /// <summary>
        /// Sequential layout mirrors the Win32 broadcast header, and dbcc_name stands for the first
        /// UTF-16 character of a name of variable length. That is why NameOffset is 28: three ints
        /// of 4 bytes each, then a 16-byte Guid.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DEV_BROADCAST_DEVICEINTERFACE filter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        private readonly HwndSource source;
        private IntPtr notificationHandle;

        public Notifier(Window window)
        {
            source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source.AddHook(WndProc);

            // Only the size, device type and class Guid are filled in, so the name field stays
            // zero when registering.
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf<DEV_BROADCAST_DEVICEINTERFACE>(),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_COMPORT,
            };
            // A failed registration returns zero, which Unregister checks for before it
            // unregisters.
            notificationHandle = RegisterDeviceNotification(source.Handle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public void Unregister()
        {
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
            }
            source.RemoveHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Offset 4 holds dbcc_devicetype. WM_DEVICECHANGE also arrives with other device
            // types, and with a zero lParam for some events, so both are checked before the name
            // is read.
            if (msg == WM_DEVICECHANGE && lParam != IntPtr.Zero
                && Marshal.ReadInt32(lParam, 4) == DBT_DEVTYP_DEVICEINTERFACE)
            {
                int eventCode = wParam.ToInt32();
                string devicePath = Marshal.PtrToStringUni(lParam + NameOffset);
                if (eventCode == DBT_DEVICEARRIVAL)
                {
                    Surprise?.Invoke(Dbt.EventType.Arrival, devicePath);
                }
                else if (eventCode == DBT_DEVICEREMOVECOMPLETE)
                {
                    Surprise?.Invoke(Dbt.EventType.RemoveComplete, devicePath);
                }
            }
            // Zero is returned and handled stays false, so WPF's own processing still sees the
            // message.
            return IntPtr.Zero;
        }
    }
}
