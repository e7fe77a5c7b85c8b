using System;
using System.Linq;
using System.Windows;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Lists the fault bits the meter reports, one line each.
    /// </summary>
    public partial class AnnounceFaultsWindow : Window
    {
        public AnnounceFaultsWindow(SystemFaultBits faults)
        {
            InitializeComponent();
            // Only the single-bit members name a fault; None and All are not faults of their own.
            FaultsList.ItemsSource = Enum.GetValues(typeof(SystemFaultBits)).Cast<SystemFaultBits>()
                .Where(bit => bit != SystemFaultBits.None && bit != SystemFaultBits.All && (faults & bit) == bit)
                .Select(bit => bit.ToString())
                .ToList();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();
        }
    }
}
