/*
 * Handles the main ribbon window's diagnostic switches, meter status bar, panel layout, toolbar
 * status text, trace helpers and a combo that opens any dialog on demand. Ribbon checkboxes write
 * straight into shared switches on Meter, Device and the static DataRecordBase, so their effect
 * reaches later records and device traffic rather than this window. Status bar actions open, close
 * and zero the meter, clear the capture buffer after confirmation, and route logging changes
 * through the logger dialog. Layout state packs the three panel coordinators into one separated
 * string and restores them, after which GridLayoutChanged recomputes splitters and toggle
 * availability. SystemRestore suspends the polling thread before touching the meter and resumes it
 * only after the user dismisses the notice.
 */
using SharedLibrary;
using PhoenixControlLibrary;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;

using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using Microsoft.Win32;

namespace PhoenixConnection
{
    /// <summary>
    /// Main window for PhoenixMeter application.
    /// </summary>
    public partial class MainWindow : RibbonWindow, ILocationAndSize
    {
        private void UploadSeqIds_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // The setting is applied only while the meter is open; a click while closed leaves
            // Meter untouched. IsChecked is a nullable bool, so comparing with true turns an
            // indeterminate state into false.
            if (sender is RibbonCheckBox item) if (MeterIsOpen) Meter.UploadSequenceIDs = (item.IsChecked == true);
        }

        private void LogData_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // RetainBinary is static on DataRecordBase, so it applies to every record and is set
            // whether or not a meter is open.
            if (sender is RibbonCheckBox item) DataRecordBase.RetainBinary = (item.IsChecked == true);
        }

        private void TimestampsAreSeqId_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // This is also a static switch on DataRecordBase, so it holds for all records, not for
            // one meter.
            if (sender is RibbonCheckBox item) DataRecordBase.TimestampsAreSeqId = (item.IsChecked == true);
        }

        /// <summary>
        /// React to System Status checkboxes by simulating system faults and forward on to the meter.
        /// </summary>
        private void ImpersonateSystemFlags_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RibbonCheckBox item)
            {
                // The Tag string is converted through FromDevice.Hex into the bits this checkbox
                // controls; an untagged checkbox uses one fixed combined mask, so it sets or
                // clears all of those bits at once. With mask 0x4 and current value 0x9, checking
                // gives 0xD and unchecking then restores 0x9, leaving other bits alone.
                uint mask = (item.Tag == null) ? 0x801C000Cu : FromDevice.Hex(item.Tag as string);
                if (item.IsChecked == true) Device.FakeSystemStatus_AsUInt |=    mask;     // Include the bit specified by the tag
                else                        Device.FakeSystemStatus_AsUInt &= ~  mask;      // Exclude the bit specified by the tag
            }
        }

        /// <summary>
        /// React to System Fault checkboxes by simulating system faults and forward on to the meter.
        /// </summary>
        private void ImpersonateSystemFaults_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RibbonCheckBox item)
            {
                // An untagged checkbox uses SystemFaultBits.All, so it raises or drops every fault
                // bit together; a tagged one affects only its own bits.
                uint mask = (item.Tag == null) ? (uint)SystemFaultBits.All : FromDevice.Hex(item.Tag as string);
                if (item.IsChecked == true) Device.FakeSystemFaults_AsUInt |=    mask;      // Include the bit specified by the tag
                else                        Device.FakeSystemFaults_AsUInt &= ~  mask;      // Exclude the bit specified by the tag
            }
        }

        /// <summary>
        /// React to Data Flag checkboxes by simulating data flags and forward on to the meter.
        /// </summary>
        private void ImpersonateDataFlags_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RibbonCheckBox item)
            {
                // An untagged checkbox uses a fixed combined mask; the uint mask is cast to
                // MeasurementFlags so it can be merged into the static FakeFlags shared by all
                // records.
                uint mask = (item.Tag == null) ? 0xB3FFu : FromDevice.Hex(item.Tag as string);
                if (item.IsChecked == true) DataRecordBase.FakeFlags |=    (MeasurementFlags)mask;      // Include the bit specified by the tag
                else                        DataRecordBase.FakeFlags &= ~  (MeasurementFlags)mask;      // Exclude the bit specified by the tag
            }
        }

        /// <summary>
        /// Feeds a decimation rate and a fixed averaging of 1 to Meter.EstimateSampleRate, and
        /// recomputes the estimate only when the decimation text parses.
        /// </summary>
        private void UpdateSampleRateEstimate()
        {
            bool badInput = false;
            uint decimation;
            if (Meter.Decimation_Enabled)
            {
                // TryParse fails on empty text, non-digits, negative numbers or values above
                // uint.MaxValue, so "abc" or "-5" marks the input bad and skips the estimate.
                badInput = ! uint.TryParse(DecimationRate_TextBox.Text, out decimation);
            }
            else
            {
                // With decimation disabled the text box is ignored and every sample counts, as a
                // rate of 1.
                decimation = 1;
            }
            var averaging = 1u;
            if (!badInput)
            {
                Meter.EstimateSampleRate(decimation, averaging);
            }
            else
            {
                _ = Meter.EstimatedSampleRate_Hz;
            }
        }


        #region Status Bar

        /// <summary>
        /// The port is opened only when the dialog returns true; Cancel or closing the window
        /// returns false or null and leaves the meter as it was.
        /// </summary>
        public void OpenMeter()
        {
            OpenMeterWindow openMeterWindow = new OpenMeterWindow(PortManager);
            var dialogResult = openMeterWindow.ShowDialog();
            if (dialogResult != true) { return; }
            OpenMeterPort(openMeterWindow.SelectedPortName, false);
        }
        /// <summary>
        /// Acquisition is stopped before the port closes, and IgnoreNextMeterDisconnect is raised
        /// ahead of CloseMeterPortNoMessage so it is already set when the port goes down.
        /// </summary>
        private void CloseMeter()
        {
            Stop();
            IgnoreNextMeterDisconnect = true;
            CloseMeterPortNoMessage();
        }

        public void ZeroMeter(bool autoStartMode)
        {
            // Without a sensor nothing happens and no dialog appears.
            if (Meter.HasSensor)
            {
                var dialogResult = new ZeroMeterWindow(PhoenixMeter, autoStartMode).ShowDialog();
                // Range choices and the ambient offset are reloaded from the meter only after a
                // zero the user confirmed.
                if (dialogResult == true)
                {
                    InitializeRangeCombo();
                    UpdateAmbientOffset();
                }
            }
        }

        public void Clear()
        {
            // A null CaptureBuffer makes this a no-op. Otherwise the statistics and histogram
            // panels are emptied first, the buffer is cleared, then detached and attached again,
            // and control enabling is refreshed last.
            if (CaptureBuffer != null)
            {
                StatisticsPanel.Clear();
                HistogramPanel.Clear();
                CaptureBuffer.Clear();
                DetachBuffer();
                AttachCaptureBuffer();
                UpdateEnabledControls();
            }
        }

        /// <summary>
        /// Clear the buffer if there is unsaved data and the user agrees it's safe.
        /// </summary>
        public bool ClearIfConfirmed(string request)
        {
            // Returns true without prompting when there is no buffer or it holds no unsaved data.
            // It returns false only when the user picks Cancel. For request "change the range" the
            // prompt reads "Your request to change the range requires clearing the buffer".
            if (CaptureBuffer != null)
                if (CaptureBuffer.HasUnsavedData)
                {
                    if (MessageBox.Show($"Your request to {request} requires clearing the buffer,\n" +
                        $"which presently holds {CaptureBuffer.Count} unsaved data samples.\n\n" +
                        $"Press OK to discard the data and proceed; Cancel to preserve the data.",
                        "Confirm Buffer Clear", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                        return false;

                    Clear();
                }
            return true;
        }

        private void DataLogging_Properties_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditDataLogSettings();
        }

        /// <summary>
        /// Opens the logger settings dialog and applies the logger's own LoggingEnabled value, only
        /// when the dialog returns true.
        /// </summary>
        private void EditDataLogSettings()
        {
            var dataLogger = PhoenixMeter.DataLogger;
            var dlgDataLogging = new DataLoggingWindow(dataLogger);
            var ok = dlgDataLogging.ShowDialog();
            if (ok == true)
                EnableDataLogging(PhoenixMeter.DataLogger.LoggingEnabled);
        }

        private void DataLoggingButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's already toggled state is the request; the confirmation below may
            // reverse it.
            ConfirmDataLogSettingChange(DataLoggingButton.IsChecked == true);
        }

        private void DataLogging_Enable_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // MenuItem.IsChecked is a plain bool, so it is passed through as is.
            if (sender is MenuItem item)
                ConfirmDataLogSettingChange(item.IsChecked);
        }

        /// <summary>
        /// Turning logging on from off goes through the settings dialog, and the outcome is read
        /// back from the logger rather than trusted from the click. For example, logging off, the
        /// user checks the button and cancels the dialog: LoggingEnabled stays false,
        /// EnableDataLogging(false) runs and the view model unchecks the button again. Turning off,
        /// or requesting on while already on, is applied directly.
        /// </summary>
        private void ConfirmDataLogSettingChange(bool requested)
        {
            bool current = PhoenixMeter.DataLogger.LoggingEnabled;
            if ((requested == true) && !current)
            {
                var dataLogger = PhoenixMeter.DataLogger;
                var dlgDataLogging = new DataLoggingWindow(dataLogger, requested);
                dlgDataLogging.ShowDialog();
                requested = PhoenixMeter.DataLogger.LoggingEnabled;
            }
            EnableDataLogging(requested);
        }

        /// <summary>
        /// The meter is switched first, then the displayed checked state is synced to the result.
        /// </summary>
        private void EnableDataLogging(bool enabling)
        {
            PhoenixMeter.DataLogging_Enabled(enabling);
            OnLoggingEnabledChanged();
        }
        private void OnLoggingEnabledChanged()
        {
            // The bound checkbox mirrors the logger's actual state, not the value that was
            // requested.
            MainViewModel.DataLogging_IsChecked = PhoenixMeter.DataLogger.LoggingEnabled;
        }

        public void SystemRestore()
        {
            // Polling stays suspended through the restore, the control refresh and the modal
            // warning, and resumes only once the user dismisses the message.
            PollingThread.Suspend();
            Meter.SystemRestore();
            // As after Import Settings: the controls, units and polling mode follow the restored
            // settings.
            UpdateMeterControls();
            MessageBox.Show(PhoenixLibrary.Properties.Resources.SystemRestoreMessage, PhoenixLibrary.Properties.Resources.SystemRestoreTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            PollingThread.Resume();
        }

        private void PhoenixMeterWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any resize suspends the preview buffer controller; moving the window does the same
            // below.
            PreviewBufferController.Suspend();
        }

        private void PhoenixMeterWindow_LocationChanged(object sender, EventArgs e)
        {
            PreviewBufferController.Suspend();
        }

        [Conditional("DEBUG")]
        private void Trace_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #region Layout State

        /// <summary>
        /// Only the first character is used for splitting, while the getter joins with the whole
        /// LayoutState_Separator string.
        /// </summary>
        public char LayoutState_Separator_Char => LayoutState_Separator[0];        // LayoutState uses the first character of this string as separator when concatenating

        /// <summary>
        /// The getter joins the three coordinators' LayoutState strings in PanelOrdinal order. The
        /// setter splits on the separator character, trims each part and writes it back, then syncs
        /// the visibility checkboxes and splitters.
        /// </summary>
        public string MainGrid_LayoutState        // 3 semicolon-separated values, in the order: Statistics, Measurements, Graphics
        {
            get
            {
                var parts = new string[] { StatisticsPanelCoordinator.LayoutState,
                                           MeasurementsPanelCoordinator.LayoutState,
                                           GraphicsPanelCoordinator.LayoutState };
                return string.Join(LayoutState_Separator, parts);
            }
            set
            {
                // Trim removes whitespace around each part, so "a; b ;c" restores "a", "b" and
                // "c".
                var parts = value.Split(LayoutState_Separator_Char);
                // A string with fewer than LayoutFieldCount parts is ignored and nothing changes;
                // extra parts beyond the three indexed ones are skipped.
                if (parts.Length >= LayoutFieldCount)
                {
                    StatisticsPanelCoordinator.LayoutState    = parts[(byte)PanelOrdinal.Statistics].Trim();
                    MeasurementsPanelCoordinator.LayoutState  = parts[(byte)PanelOrdinal.Measurements].Trim();
                    GraphicsPanelCoordinator.LayoutState      = parts[(byte)PanelOrdinal.Graphics].Trim();
                    StatisticsVisible_Checkbox.IsChecked      = StatisticsPanelCoordinator.IsVisible;
                    MeasurementsVisible_Checkbox.IsChecked    = MeasurementsPanelCoordinator.IsVisible;
                    GraphicsVisible_Checkbox.IsChecked        = GraphicsPanelCoordinator.IsVisible;
                    // The checkboxes are set before GridLayoutChanged runs, so it reads their
                    // final state.
                    GridLayoutChanged();
                }
            }
        }

        /// <summary>
        /// This is the inverse of GetBool for the "1"/"0" form.
        /// </summary>
        private string BoolToString(bool value) { return value ? "1" : "0"; }

        /// <summary>
        /// Any nonzero integer counts as true: "1" or "-2" give true, while "0", "" or "yes" give
        /// false.
        /// </summary>
        public bool GetBool(string s)
        {
            return int.TryParse(s, out int value) && (value != 0);
        }
        #endregion
        #region Grid Layout
        /// <summary>
        /// Each visibility helper sets its coordinator, recomputes the grid, then syncs both the
        /// View menu item and the ribbon checkbox so the two controls agree.
        /// </summary>
        private void MeasurementsVisibility(bool isVisible)
        {
            MeasurementsPanelCoordinator.IsVisible = isVisible;
            GridLayoutChanged();
            View_Measurement_MenuItem   .IsChecked = isVisible;
            MeasurementsVisible_Checkbox.IsChecked = isVisible;
        }
        private void GraphicsVisibility(bool isVisible)
        {
            GraphicsPanelCoordinator.IsVisible = isVisible;
            GridLayoutChanged();
            View_Graphics_MenuItem          .IsChecked = isVisible;
            GraphicsVisible_Checkbox.IsChecked = isVisible;
        }
        private void StatisticsVisibility(bool isVisible)
        {
            StatisticsPanelCoordinator.IsVisible = isVisible;
            GridLayoutChanged();
            View_Statistics_MenuItem    .IsChecked = isVisible;
            StatisticsVisible_Checkbox  .IsChecked = isVisible;
        }

        /// <summary>
        /// Hidden splitters are collapsed, not just hidden, so they take no grid space.
        /// </summary>
        private bool VerticalSplitter_IsVisible      { get=>VerticalSplitter.IsVisible; set => VerticalSplitter.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        private bool HorizontalSplitter_IsVisible     { get=>HorizontalSplitter.IsVisible; set => HorizontalSplitter.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        private void GridLayoutChanged()
        {
            // The vertical splitter appears only when Statistics is visible beside at least one
            // other panel. The horizontal one appears only when Measurements and Graphics are both
            // visible.
            VerticalSplitter_IsVisible      = StatisticsPanelCoordinator.IsVisible && (MeasurementsPanelCoordinator.IsVisible || GraphicsPanelCoordinator.IsVisible);
            HorizontalSplitter_IsVisible    = MeasurementsPanelCoordinator.IsVisible && GraphicsPanelCoordinator.IsVisible;

            // Each panel's toggle is enabled only while at least one of the other two panels is
            // visible, so the last visible panel can never be hidden. With only Graphics showing,
            // Graphics' toggles are disabled and the other two stay enabled.
            View_Statistics_MenuItem.IsEnabled = StatisticsVisible_Checkbox.IsEnabled = MeasurementsPanelCoordinator.IsVisible || GraphicsPanelCoordinator.IsVisible;
            View_Measurement_MenuItem.IsEnabled = MeasurementsVisible_Checkbox.IsEnabled = StatisticsPanelCoordinator.IsVisible || GraphicsPanelCoordinator.IsVisible;
            View_Graphics_MenuItem.IsEnabled = GraphicsVisible_Checkbox.IsEnabled = MeasurementsPanelCoordinator.IsVisible   || StatisticsPanelCoordinator.IsVisible;
       }
        #endregion
        #region Toolbar

        [NoIo]
        private void UpdatePrimaryStatus()
        {
            // An open meter maps Ready to Running, Mute to Inspecting and Sleep to Searching. Any
            // other sensor state leaves the current status unchanged. A closed meter always shows
            // Waiting.
            if (MeterIsOpen)
                switch (Meter.SensorState)
                {
                    case SensorState.Ready:
                        SetPrimaryStatus(PrimaryStatus.Running); break;
                    case SensorState.Mute:
                        SetPrimaryStatus(PrimaryStatus.Inspecting); break;
                    case SensorState.Sleep:
                        SetPrimaryStatus(PrimaryStatus.Searching); break;
                }
            else
                SetPrimaryStatus(PrimaryStatus.Waiting);
        }

        [NoIo]
        private void SetPrimaryStatus(PrimaryStatus status)
        {
            // The measurement panel receives the status before the toolbar text changes.
            MeasurementPanel.SetPrimaryStatus(status);

            switch (status)
            {
                case PrimaryStatus.Waiting:
                    PrimaryStatusIndicator.Text = PhoenixLibrary.Properties.Resources.SearchingForMeter;
                    ClearSensorGroup();
                    break;
                case PrimaryStatus.Searching:
                    PrimaryStatusIndicator.Text = PhoenixLibrary.Properties.Resources.SearchingForSensor;
                    ClearSensorGroup();
                    break;
                case PrimaryStatus.Inspecting:
                    PrimaryStatusIndicator.Text = PhoenixLibrary.Properties.Resources.InspectingSensor;
                    ClearSensorGroup();
                    break;
                case PrimaryStatus.Running:
                    PrimaryStatusIndicator.Visibility   = Visibility.Collapsed;
                    TemperatureStatusPanel.Visibility   = Visibility.Visible;
                    break;
            }
            // Every status except Running clears the temperature readout and swaps the text
            // indicator back in place of the temperature panel.
            if (status != PrimaryStatus.Running)
            {
                ClearTemperatureStatus();
                PrimaryStatusIndicator.Visibility   = Visibility.Visible;
                TemperatureStatusPanel.Visibility   = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Display status by querying the last sample in the preview buffer
        /// (sufficient because it starts up in preview mode).
        /// </summary>
        private void UpdateLPEM_Status()
        {
            // An empty preview buffer clears the label instead of reading a missing last sample.
            if (PreviewBuffer.Count > 0)
                SetLPEM_Status(PreviewBuffer.Last.Flags);
            else
                ClearLPEM_Status();
        }

        /// <summary>
        /// Clear status display.
        /// </summary>
        private void ClearLPEM_Status()
        {
            LPEM_StatusLabel.Text = "";
        }

        /// <summary>
        /// Do a simple update based on flags from one sample.
        /// </summary>
        private void SetLPEM_Status(MeasurementFlags measurementFlags)
        {
            // Only the Aux2 flag is tested: set shows StatusCalculating, clear shows
            // StatusSearching.
            LPEM_StatusLabel.Text = ((measurementFlags & MeasurementFlags.Aux2) != 0) ? PhoenixLibrary.Properties.Resources.StatusCalculating : PhoenixLibrary.Properties.Resources.StatusSearching;
        }

        [NoIo]
        private void SetRunningStatus(bool running)
        {
            RunningStatusIndicator.Text = running ? "Running" : "";
        }
        public void UpdateAmbientOffset()
        {
            // The panel is shown only for an optical sensor, and the baseline is queried only in
            // that case.
            AmbientOffsetPanel.Visibility = Meter.Sensor_IsOptical ? Visibility.Visible : Visibility.Collapsed;
            if (Meter.Sensor_IsOptical)
            {
                double zeroBaseline = Meter.QueryZeroBaseline();
                Trace("baseline = {0}", zeroBaseline);
                // A nonzero baseline such as 0.0012 is formatted through ValueFormatter with the
                // Watts suffix; exactly zero shows the ZeroBaseline text instead.
                AmbientOffset.Text = (zeroBaseline != 0) ? ValueFormatter.FormatWithSuffix(zeroBaseline, Units.Watts) : ZeroBaseline;
            }
        }

        private void AmbientOffsetQuery_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            UpdateAmbientOffset();
        }

        #endregion



        #endregion
        #region Feedback

        /// <summary>
        /// Calling with no argument clears the label.
        /// </summary>
        protected void SetAuxilliaryStatus(string status="") { AuxilliaryStatusLabel.Text = status; }

        /// <summary>
        /// Generic application error handling, displaying notice to user and writing stack trace to file.
        /// </summary>
        public static void ShowError(Exception ex, string title)
        {
            // Note the argument order: ShowError takes the exception first, while FatalErrorExit
            // takes the title first.
            App.ShowUnexpectedError(title, ex);
        }

        /// <summary>
        /// Generic application error handling, displaying notice to user and writing stack trace to file.
        /// </summary>
        public static void FatalErrorExit(string title, Exception ex)
        {
            App.ShowFatalError(title, ex);
        }

        public void SummarizeMemoryUsage()
        {
            var process = Process.GetCurrentProcess();
        }
        #endregion
        #region Helpers

        /// <summary>
        /// Trace carries no Conditional attribute, so its calls and their arguments are evaluated
        /// in every build.
        /// </summary>
        public void Trace(string format, params object[] args)
        {
        }

        /// <summary>
        /// Calls to each Conditional trace method, argument expressions included, are omitted
        /// unless the named symbol is defined in the calling build.
        /// </summary>
        [Conditional("TRACE_LOGGING")]
        public void TraceLogging(string format, params object[] args) { }

        [Conditional("TRACE_INIT")]
        public void TraceInit(string format, params object[] args) { }

        [Conditional("TRACE_LAYOUT")]
        public void TraceLayout(string format, params object[] args) { }

        [Conditional("TRACE_REFRESH")]
        public void TraceRefresh(string format, params object[] args) { }

        [Conditional("TRACE_CAN_EXECUTE")]
        public void TraceCanExecute(string format, params object[] args) { }

        [Conditional("TRACE_OPERATING_MODE")]
        public void TraceOperatingMode(string format, params object[] args) { }

        [Conditional("TRACE_OPERATING_RANGE")]
        public void TraceOperatingRange(string format, params object[] args) { }

        [Conditional("TRACE_SENSOR")]
        public void TraceSensor(string format, params object[] args) { }

        [Conditional("TRACE_AUTO_UPDATE")]
        static public void TraceAutoUpdate(string format, params object[] args) { }

        [Conditional("TRACE_WAVE")]
        public void TraceWave(string format, params object[] args) { }

        [Conditional("TRACE_WAVE")]
        public void TraceWave(Control sender, string format, params object[] args)
        {
        }

        private string WaveComboName(Control sender)
        {
            if (sender == QuickWavelengthCombo) return "QuickWaveCombo";
            if (sender == Wavelength_Combo) return "WaveCombo";
            return (sender == null) ? "<none>" : @"Unk";
        }

        [Conditional("TRACE_SURPRISE")]
        public void TraceSurprise(string format, params object[] args) { }

        [Conditional("TRACE_ATTACH")]
        public void TraceAttach(string format, params object[] args) { }

        [Conditional("TRACE_RESOURCES")]
        public void TraceResources(string format, params object[] args) { }

        [Conditional("TRACE_RESOURCES")]
        public void TraceResources(ResourceDictionary resources, int indent=0)
        {
            indent++;
            foreach (var key in resources.Keys)
            {
                var view = resources[key] as FlowDocumentScrollViewer;
            }
            foreach (ResourceDictionary childResources in resources.MergedDictionaries)
            {
            }
        }
        #endregion
        #region LaunchDialog

        /// <summary>
        /// Load this ComboBox from the entries in the DialogSelection enumeration
        /// </summary>
        private void InitializeLaunchDialog()
        {
            LaunchDialog_Combo.ItemsSource = LaunchDialogOption.Options;
            // Selects the first option, so Options must hold at least one entry.
            LaunchDialog_Combo.SelectedItem = LaunchDialogOption.Options[0];
        }

        private void LaunchDialog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var Combo = sender as ComboBoxFlat;
            if (sender != null)
            switch ((Combo.SelectedItem as LaunchDialogOption)?.Value)
            {
                default:
                    break;
                case DialogSelection.None:
                case DialogSelection.OverTempOff:
                    break;
                case DialogSelection.About:
                    {
                        AboutWindow window = new AboutWindow();
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.DataLogging:
                    EditDataLogSettings();
                break;
                case DialogSelection.PulseAnalysisSettings:
                    {
                        var window = new PulseAnalysisSettingsWindow();
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.EditWavelengths:
                    EditWavelengthTable();
                break;
                // Unlike OpenMeter, the dialog result and selected port are not used here, so no
                // port is opened.
                case DialogSelection.OpenMeter:
                    {
                        OpenMeterWindow openMeterWindow = new OpenMeterWindow(PortManager);
                        openMeterWindow.ShowDialog();
                    }
                break;
                case DialogSelection.Details:
                    ShowSystemInfo();
                break;
                case DialogSelection.Transcript:
                    ShowTranscript();
                break;
                case DialogSelection.ErrorLog:
                    ShowErrorLog();
                break;
                case DialogSelection.UnexpectedNonfatal:
                    {
                        // Shows the error window with a new NullReferenceException; the thread
                        // variant below also passes true as its third argument.
                        UnexpectedErrorWindow window = new UnexpectedErrorWindow("Unhandled Exception (UI)", new NullReferenceException());
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.UnexpectedFatal:
                    {
                        UnexpectedErrorWindow window = new UnexpectedErrorWindow("Unhandled Exception (Thread)", new NullReferenceException(), true);
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.ZeroMeter:
                    {
                        var window = new ZeroMeterWindow(PhoenixMeter, true);
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.ZeroMeterError:
                    {
                        var window = new ZeroMeterWindow(PhoenixMeter, true);
                        // Show returns at once, unlike ShowDialog, so ShowError runs while the
                        // zero window is already on screen.
                        window.Show();
                        window.ShowError();
                    }
                break;
                case DialogSelection.OverTempOn:
                    SetOvertempStatus(true);
                break;
                case DialogSelection.AnnounceFaultsAll:
                    {
                        AnnounceFaultsWindow window = new AnnounceFaultsWindow(SystemFaultBits.All);
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.AnnounceFaults2:
                    {
                        AnnounceFaultsWindow window = new AnnounceFaultsWindow(SystemFaultBits.Register2);
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.FirmwareUpgrade:
                    {
                        var window = new FirmwareUpgradeWindow(Meter);
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.MissingData:
                    {
                        var window = new MissingDataWindow();
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.SnapshotValidate:
                    {
                        // ForceAllErrors is set in the initializer before the dialog opens.
                        var window = new SnapshotValidateWindow(Meter) { ForceAllErrors = true };
                        window.ShowDialog();
                    }
                break;
                case DialogSelection.AnnounceLowSpeedSnapshotModeConflict:
                        ResolveLowSpeedSnapshotModeConflict();
                    break;
                case DialogSelection.AnnounceNoSuitablePortFound:
                        AnnounceNoSuitablePortFound();
                    break;
                case DialogSelection.ShowUpdateLaunchFailure:
                        Updates.ShowUpdateLaunchFailure();
                    break;
                case DialogSelection.ShowMeterDisconnected:
                        ShowMeterDisconnected();
                    break;
                case DialogSelection.ShowOpenMeterException:
                        // Passes a fixed port name and a new NullReferenceException to the
                        // exception notice.
                        ShowOpenMeterException("COM89", new NullReferenceException());
                    break;
                case DialogSelection.DAQ_Start:
                        SetDAQ_Status(DAQ_State.Starting);
                    break;
                case DialogSelection.DAQ_Waiting:
                        SetDAQ_Status(DAQ_State.Waiting);
                    break;
                case DialogSelection.DAQ_EnableForceTriggerButton:
                        SetDAQ_Status(DAQ_State.Running);
                    break;
                case DialogSelection.DAQ_Loading:
                        // Loading is shown with a value of 50.0; the other DAQ cases pass only a
                        // state.
                        SetDAQ_Status(DAQ_State.GiddyUp, 50.0);
                    break;
                case DialogSelection.DAQ_Stop:
                        SetDAQ_Status(DAQ_State.Ready);
                    break;
            }
        }
        #endregion

    }
}
