/*
 * Both launchers build a path under AppContext.BaseDirectory and pass it to Process.Start with
 * UseShellExecute set, so the shell opens the .htm page with its associated program instead of
 * trying to run the file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PhoenixLibrary
{
    /// <summary>
    /// Opens the help pages that are installed beside the program, through the shell.
    /// </summary>
    public static class Help
    {
        internal const string HelpFileName = "PhoenixConnection.htm";
        internal const string SnapshotTopic = "SnapshotMode.htm";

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
            // The snapshot topic is a separate page beside the general help, opened the same way.
            Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, SnapshotTopic)) { UseShellExecute = true });
        }
    }
}
