using System;
using System.Diagnostics;
using System.IO;

namespace PhoenixLibrary
{
    /// <summary>
    /// Opens the help file that is installed beside the program.
    /// </summary>
    public static class Help
    {
        private const string HelpFileName = "PhoenixConnection.chm";
        private const string SnapshotTopic = "SnapshotMode.htm";

        private static string HelpFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, HelpFileName); }
        }

        public static void LaunchGeneralHelp()
        {
            Process.Start(new ProcessStartInfo(HelpFile) { UseShellExecute = true });
        }

        public static void LaunchSnapshotHelpTopic()
        {
            Process.Start(new ProcessStartInfo("hh.exe", string.Format("\"{0}::/{1}\"", HelpFile, SnapshotTopic)) { UseShellExecute = true });
        }
    }
}
