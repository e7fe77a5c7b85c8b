using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter's own identity and firmware.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Status bits ORed into what the meter reports, to try the program's reactions.
        /// </summary>
        public static uint FakeSystemStatus_AsUInt { get; set; }

        /// <summary>
        /// Fault bits ORed into what the meter reports, to try the program's reactions.
        /// </summary>
        public static uint FakeSystemFaults_AsUInt { get; set; }

        public bool FirmwareVersion_HasForceCommand
        {
            get { throw new NotImplementedException(); }
        }
    }
}
