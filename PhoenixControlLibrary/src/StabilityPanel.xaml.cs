/*
 * Shows beam stability through a target view and a chart that share one zoom factor and one
 * capture buffer. The zoom combo lists the zoom options and starts on the default one. Its
 * selection sets ZoomFactor, which writes the value to both controls. Incoming position records
 * are passed on only to the target view.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    public partial class StabilityPanel : UserControl
    {
        public double ZoomFactor
        {
            // The getter reads from BeamTarget alone, and the setter keeps BeamChart equal to it.
            get { return BeamTarget.ZoomFactor; }
            set
            {
                BeamTarget.ZoomFactor = value;
                BeamChart.ZoomFactor = value;
            }
        }

        public StabilityPanel()
        {
            InitializeComponent();

            // Do post-InitializeComponent initialization here
            ZoomCombo.ItemsSource = TargetZoomOption.Options;
            ZoomCombo.SelectedItem = TargetZoomOption.Default;
            // The aperture combo is hidden, and its selection handler does nothing.
            ApertureCombo.Visibility = Visibility.Hidden;
        }

        private void PositionStabilityPanel_Loaded( object sender, RoutedEventArgs e )
        {
        }


        private void PositionStabilityPanel_Unloaded( object sender, RoutedEventArgs e )
        {
        }

        private void ZoomCombo_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // An added item that is not a TargetZoomOption casts to null and is ignored.
            TargetZoomOption zoomOption = e.AddedItems[0] as TargetZoomOption;
            if (zoomOption != null)
            {
                ZoomFactor = zoomOption.Value;
            }
        }




        private void ApertureCombo_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {

        }

        // Actions
        public void AttachCaptureBuffer( CaptureBuffer CaptureBuffer )
        {
            // Both views attach to the same buffer instance.
            BeamChart.AttachDatasource( CaptureBuffer );
            BeamTarget.AttachDatasource(CaptureBuffer);
        }

        public void UpdatePosition( DataRecordSingle data )
        {
            // A record that is not a DataRecordQuad reaches BeamTarget as null.
            BeamTarget.UpdatePosition(data as DataRecordQuad);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to Trace are removed unless
        /// TRACE_POSITION_PANEL is defined.
        /// </summary>
        [Conditional("TRACE_POSITION_PANEL")]
        protected void Trace( string format, params object[] args )
        {
        }




    }
}
