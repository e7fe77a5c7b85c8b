using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The meter's and sensor's system information. Like the transcript windows it lives as long
    /// as the program: closing it only hides it, and Shutdown really closes it.
    /// </summary>
    public partial class DetailsWindow : Window, ILocationAndSize
    {
        public DetailsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the details again, as the meter and its sensor may have changed since last shown.
        /// </summary>
        public void ReloadDetails(PhoenixMeter phoenixMeter)
        {
            var details = new List<KeyValuePair<string, string>>();
            Meter meter = phoenixMeter.Meter;
            if (!phoenixMeter.IsOpen)
            {
                details.Add(Detail("Meter", "Not connected"));
            }
            else
            {
                details.Add(Detail("Meter", meter.SystemType));
                details.Add(Detail("Meter serial number", meter.SerialNumber));
                details.Add(Detail("Firmware version", meter.Device.FirmwareVersion.ToString()));
                Sensor sensor = phoenixMeter.SelectedSensor;
                details.Add(Detail("Sensor type", sensor.SensorTypeAndQualifier));
                if (sensor.SensorType != SensorType.NoSensor)
                {
                    details.Add(Detail("Sensor model", sensor.ModelName));
                    details.Add(Detail("Sensor serial number", sensor.SerialNumber));
                }
            }
            DetailsList.ItemsSource = details;
        }

        private static KeyValuePair<string, string> Detail(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        public void Shutdown()
        {
            Closing -= Window_Closing;
            Close();
        }
    }
}
