using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Adds wavelengths to the sensor's table and removes those the user added; the calibrated
    /// entries stay. The table is changed on the meter as the user goes.
    /// </summary>
    public partial class EditWavelengthsWindow : Window
    {
        private readonly WavelengthsTable WavelengthsTable;

        /// <summary>
        /// True once anything was added or removed.
        /// </summary>
        public bool Changed { get; private set; }

        /// <summary>
        /// The wavelength added last, or 0 when none was added.
        /// </summary>
        public uint AddedWavelength { get; private set; }

        public EditWavelengthsWindow(string sensorDescription, WavelengthsTable wavelengthsTable)
        {
            InitializeComponent();
            SensorDescription.Text = sensorDescription;
            WavelengthsTable = wavelengthsTable;
            ReloadList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();
        }

        private void ReloadList()
        {
            WavelengthsList.ItemsSource = WavelengthsTable.Ordered.ToList();
        }

        private string NewWavelength_ValidateString(string text)
        {
            uint wavelength;
            string error = Validate.UInt_GZ(Validate.StripSuffix(text), out wavelength);
            if (error != null)
            {
                return error;
            }
            // The same checks, in the same order, as adding a wavelength in the main window.
            if (WavelengthsTable.Contains(wavelength))
            {
                return string.Format(PhoenixLibrary.Properties.Resources.AddWavelengthConflictMessage, wavelength);
            }
            if (!WavelengthsTable.ValidRange(wavelength))
            {
                return string.Format(PhoenixLibrary.Properties.Resources.AddWavelengthRangeErrorMessage, wavelength);
            }
            return null;
        }

        private void NewWavelength_AcceptString(string text)
        {
            uint wavelength;
            Validate.UInt_GZ(Validate.StripSuffix(text), out wavelength);
            WavelengthsTable.Add(wavelength);
            Changed = true;
            AddedWavelength = wavelength;
            ReloadList();
            WavelengthsList.SelectedItem = wavelength;
            NewWavelength.SetText("");
        }

        private void WavelengthsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemoveButton.IsEnabled = WavelengthsList.SelectedItem is uint wavelength && WavelengthsTable.IsAdded(wavelength);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (WavelengthsList.SelectedItem is uint wavelength)
            {
                WavelengthsTable.Remove(wavelength);
                Changed = true;
                // A removed addition is no longer one to select on return.
                if (AddedWavelength == wavelength)
                {
                    AddedWavelength = 0;
                }
                ReloadList();
            }
        }
    }
}
