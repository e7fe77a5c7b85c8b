using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Where the program's files go.
    /// </summary>
    public static class Pathnames
    {
        /// <summary>
        /// The settings file of the sensor, or null when there is none.
        /// </summary>
        public static string FindLoadFilename(Sensor sensor)
        {
            throw new NotImplementedException();
        }

        public static string ImportExportBufferDefault
        {
            get { throw new NotImplementedException(); }
        }

        public static string ExportDesktopFolderName
        {
            get { throw new NotImplementedException(); }
        }

        public static string ExportBufferToDesktopUniqueFilename()
        {
            throw new NotImplementedException();
        }
    }
}
