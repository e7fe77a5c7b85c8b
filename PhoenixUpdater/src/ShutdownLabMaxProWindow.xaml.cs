/*
 * Asks the user, through a modal dialog, how to deal with running processes named
 * "PhoenixConnection", and can kill them. Shutdown loops: it looks the processes up by name and
 * returns true once none are left; otherwise it shows the dialog with their count. Cancel stops
 * with false, Manual rechecks the processes, and Automatic sets AutoClose, which ends the loop so
 * KillAll runs.
 */
namespace PhoenixUpdater {
    using System;
    using System.Windows;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for ShutdownLabMaxProWindow.xaml
    /// </summary>
    public partial class ShutdownLabMaxProWindow : Window {
        public const string LabProMaxName = "PhoenixConnection";
        public string ApplicationName { get; set; }
        public string NumberInstances { get; set; }

        public bool AutoClose { get; protected set; }

        public ShutdownLabMaxProWindow (string applicationName, int numberInstances) {
            InitializeComponent ();
            // The properties raise no change notification, so they must be set before the
            // DataContext, whose change reads the bindings.
            this.ApplicationName = applicationName;
            this.NumberInstances = numberInstances.ToString ();
            Document.DataContext = this;
        }

        private void Window_Loaded (object sender, RoutedEventArgs e) {
        }

        private void CancelButton_Click (object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void ManualButton_Click (object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void AutomaticButton_Click (object sender, RoutedEventArgs e) {
            AutoClose = true;
            DialogResult = true;
        }

        /// <summary>
        /// Returns true when no matching process is running or every one was killed, and false when
        /// the dialog is cancelled or a kill fails.
        /// </summary>
        public static bool Shutdown () {
            Process [] all;
            ShutdownLabMaxProWindow shutdownLabMaxProWindow;
            do {
                all = Process.GetProcessesByName (LabProMaxName);
                if (all.Length == 0) {
                    return true;
                }
                shutdownLabMaxProWindow = new ShutdownLabMaxProWindow (LabProMaxName, all.Length);
                // Closing the window without a button also gives false in WPF, so it counts as
                // Cancel.
                if (shutdownLabMaxProWindow.ShowDialog () == false) {
                    return false;
                }
            } while (!shutdownLabMaxProWindow.AutoClose);
            // Only processes from the last lookup are killed; any started after the dialog closed
            // are not included.
            return KillAll (all);
        }

        private static bool KillAll (Process [] all) {
            foreach (Process exe in all) {
                try {
                    exe.Kill ();
                }
                catch (Exception error) {
                    MessageBox.Show (error.Message, "Exception trying to kill " + exe.ProcessName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Stops at the first failure, leaving the rest of the array running.
                    return false;
                }
            }
            return true;
        }
    }
}
