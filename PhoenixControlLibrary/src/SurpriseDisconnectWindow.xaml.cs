/*
 * Shows a dialog naming a port that has been disconnected, displays live elapsed time and event
 * counts, and lets the user choose whether to reopen the port and restart. The caller builds it
 * with the port name and whether it was running, calls Update repeatedly, then reads Reopen and
 * Restart once it closes. Cancel clears both choices before closing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Interaction logic for SurpriseDisconnectWindow.xaml
    /// </summary>
    [SharedLibrary.API(SharedLibrary.APICategory.Windows,
                      "Announce a Surprise Disconnect, while waiting for its recovery")]
    public partial class SurpriseDisconnectWindow : Window
    {
        public String PortName;
        public Boolean Reopen {
            get {
                return ReOpenCheckbox.IsChecked == true;
            }
        }
        /// <summary>
        /// Restart also requires Reopen, so a checked restart box alone still yields false.
        /// </summary>
        public Boolean Restart {
            get {
                return Reopen && ReStartCheckbox.IsChecked == true;
            }
        }

        public SurpriseDisconnectWindow(String portName, Boolean wasRunning)
		{
            InitializeComponent();
            PortName = portName;
            ReStartCheckbox.IsChecked = wasRunning;
            ReOpenCheckbox.IsChecked = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();
            // The text is filled at load, so PortName changes made before loading still appear.
            PortNameTextBlock.Text = PortName;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReOpenCheckbox.IsChecked = false;
            ReStartCheckbox.IsChecked = false;
            this.Close();
        }

        private void ReOpenCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking reopen also clears restart, keeping both boxes consistent with the
            // Restart property.
            if (ReOpenCheckbox.IsChecked == false)
            {
                ReStartCheckbox.IsChecked = false;
            }
        }

        private void ReStartCheckbox_Click(object sender, RoutedEventArgs e)
        {

        }

        public void Update(Stopwatch stopwatch, int RemoveCount, int AttachCount, int ReopenCount)
		{
			// For example, 12345 ms becomes 12.345 seconds with three decimals.
			ElapsedTime.Text = (stopwatch.ElapsedMilliseconds / 1000.0).ToString("f3");
			RemovalsCount.Text = RemoveCount.ToString();
			AttachesCount.Text = AttachCount.ToString();
			OpensCount.Text = ReopenCount.ToString();
		}
    }
}
