using System;
using System.IO;
using System.Linq;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Where the program's files go.
    /// </summary>
    public static class Pathnames
    {
        private const string ProgramFolderName = "PhoenixConnection";

        /// <summary>
        /// The settings file of the sensor, named by its model and serial number in the program's
        /// folder of the user's application data, or null when there is no sensor.
        /// </summary>
        public static string FindLoadFilename(Sensor sensor)
        {
            if (sensor == null || sensor.SensorType == SensorType.NoSensor)
            {
                return null;
            }
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProgramFolderName, "Sensors");
            Directory.CreateDirectory(folder);
            string name = sensor.ModelName + " " + sensor.SerialNumber;
            name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(folder, name + ".phocon");
        }

        public static string ImportExportBufferDefault
        {
            get { return Path.Combine(StandardPathnames.DesktopFolder, "Capture Buffer.csv"); }
        }

        /// <summary>
        /// The desktop folder that buffers are exported to after a fatal data error.
        /// </summary>
        public static string ExportDesktopFolderName
        {
            get { return ProgramFolderName + " Exports"; }
        }

        /// <summary>
        /// A new file in ExportDesktopFolderName, named by the time; the folder is created.
        /// </summary>
        public static string ExportBufferToDesktopUniqueFilename()
        {
            string folder = Path.Combine(StandardPathnames.DesktopFolder, ExportDesktopFolderName);
            Directory.CreateDirectory(folder);
            string filename = Path.Combine(folder, StandardPathnames.TimestampString + ".csv");
            // The time has whole seconds, so a second export within one second gets a number.
            return File.Exists(filename) ? DestinationPathname.GenerateUniqueFilename(filename) : filename;
        }
    }
}
