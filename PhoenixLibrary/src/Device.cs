using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter's own identity and firmware, from its *IDN? answer.
    /// </summary>
    public class Device
    {
        // Older firmware lacks commands the program relies on; 2.1 added the force trigger.
        private static readonly Version MinimumFirmware = new Version(2, 0);
        private static readonly Version ForceCommandFirmware = new Version(2, 1);

        internal Device(string identity)
        {
            string[] parts = (identity ?? "").Split(',');
            SystemType = parts[0].Trim();
            SerialNumber = parts.Length > 1 ? parts[1].Trim() : "";
            Version version;
            FirmwareVersion = parts.Length > 2 && Version.TryParse(parts[2].Trim(), out version) ? version : new Version(0, 0);
        }

        /// <summary>
        /// Status bits ORed into what the meter reports, to try the program's reactions.
        /// </summary>
        public static uint FakeSystemStatus_AsUInt { get; set; }

        /// <summary>
        /// Fault bits ORed into what the meter reports, to try the program's reactions.
        /// </summary>
        public static uint FakeSystemFaults_AsUInt { get; set; }

        public string SystemType { get; private set; }
        public string SerialNumber { get; private set; }
        public Version FirmwareVersion { get; private set; }

        internal bool IsObsolete
        {
            get { return FirmwareVersion < MinimumFirmware; }
        }

        public bool FirmwareVersion_HasForceCommand
        {
            get { return FirmwareVersion >= ForceCommandFirmware; }
        }
    }
}
