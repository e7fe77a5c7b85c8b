/*
 * Builds a checklist of the meter settings that snapshot mode needs, and shows what must change
 * for each one. Validate skips the dialog when the meter reports its snapshot settings as valid;
 * otherwise it opens the window modally. When the window loads, each check fills its own table
 * cell through AddItem. Validate returns true only when Confirm sets DialogResult, because closing
 * through Cancel leaves ShowDialog returning false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PhoenixLibrary;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    public partial class SnapshotValidateWindow : Window
    {
        protected Meter Meter;
        public bool ChangesRequired;
        public bool ForceAllErrors;

        public SnapshotValidateWindow( Meter meter )
        {
            InitializeComponent();
            Meter = meter;
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            AddItem( PowerModeActionCell, Meter.OperatingMode_IsPower, "Set Op Mode to Power" );
            AddItem( HighSpeedActionCell, Meter.HighSpeedChannel_IsSelected, "Turn On High Speed" );
            AddItem( AutoRangeActionCell, !Meter.AutoRangeSelected, "Turn Off Auto Range" );

            //// Capture
            {
                CaptureBuffer captureBuffer = Meter.CaptureBuffer;
                // A capacity equal to SnapshotMaxCapacity still counts as valid; only a larger
                // value asks for a decrease.
                bool capacityValid = Meter.Capacity <= Meter.SnapshotMaxCapacity;
                // A null capture buffer counts as holding no unsaved data.
                bool hasUnsavedData = (captureBuffer != null) && captureBuffer.HasUnsavedData;
                AddItem( CapacityActionCell, capacityValid, String.Format( "Decrease Data Capacity to {0}", Meter.SnapshotMaxCapacity ) );
                // A null buffer reports 0 samples, so with ForceAllErrors set the row reads
                // "Discard 0 unsaved data samples".
                AddItem( UnsavedDataActionCell, !hasUnsavedData, String.Format( "Discard {0} unsaved data samples", captureBuffer != null ? captureBuffer.Count : 0 ) );
            }

            this.CenterOnMain();
        }

        private void AddItem( TableCell cell, bool settingIsValid, string text )
        {
            // With ForceAllErrors set, every row is treated as invalid and shows its action text.
            settingIsValid &= !ForceAllErrors;
            Paragraph paragraph = new Paragraph( new Run( settingIsValid ? "None" : text ) );
            if ( !settingIsValid)
            {
                paragraph.Background = Brushes.Yellow;
            }
            cell.Blocks.Add( paragraph );
        }

        private void Cancel_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void Confirm_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }

        public bool Validate()
        {
            if ( Meter.SnapshotSettingsValid )
            {
                return true;
            }
            ChangesRequired = true;
            // ChangesRequired is set only on this path, because valid settings return before the
            // dialog is shown.
            return ShowDialog() == true;
        }
    }
}
