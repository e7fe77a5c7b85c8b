using System;
using System.IO;

namespace SharedLibrary
{
    /// <summary>
    /// Where files are suggested by default: on the desktop, named by the time.
    /// </summary>
    public static class StandardPathnames
    {
        public static string DesktopFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        /// <summary>
        /// The current time, e.g. "2024-03-05 14.07.31", with no character a file name forbids.
        /// </summary>
        public static string TimestampString
        {
            get { return DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"); }
        }

        public static string TimestampFilenameOnDesktop(string extension)
        {
            return Path.Combine(DesktopFolder, TimestampString + extension);
        }

        public static string ReplaceExtension(string path, string newExtension)
        {
            return Path.ChangeExtension(path, newExtension);
        }
    }
}
