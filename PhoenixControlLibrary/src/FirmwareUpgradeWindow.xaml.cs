using System.Windows;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Tells the user that the meter's hardware or firmware is older than this program needs.
    /// </summary>
    public partial class FirmwareUpgradeWindow : Window
    {
        public FirmwareUpgradeWindow(Meter meter)
        {
            InitializeComponent();
            Message.Text = string.Format(
                "The meter {0} (serial number {1}) has firmware version {2}. " +
                "This hardware or firmware is older than this program needs, so some functions may not work. " +
                "Please have the meter upgraded.",
                meter.SystemType, meter.SerialNumber, meter.Device.FirmwareVersion);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();
        }
    }
}
