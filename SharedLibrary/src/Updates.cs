using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace SharedLibrary
{
    /// <summary>
    /// The update check is done by the updater program, which lists the versions newer than the
    /// one that started it.
    /// </summary>
    public static class Updates
    {
        public const string UpdaterFilename = "PhoenixUpdater.exe";

        /// <summary>
        /// Starts the updater from this program's folder with "/version:" and this program's
        /// version. False if it could not be started.
        /// </summary>
        public static bool Check()
        {
            string updater = Path.Combine(System.AppContext.BaseDirectory, UpdaterFilename);
            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            try
            {
                Process.Start(new ProcessStartInfo(updater, "/version:" + version) { UseShellExecute = false });
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        public static void ShowUpdateLaunchFailure()
        {
            MessageBox.Show("The updater (" + UpdaterFilename + ") could not be started from the program's folder.",
                            "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
