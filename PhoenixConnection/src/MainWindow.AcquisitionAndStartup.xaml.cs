/*
 * Drives the main window's acquisition display and wires its services together when it starts.
 * Acquisition state events pass through DAQ_StateChanged into SetDAQ_Status, which picks labels,
 * the force trigger button and the progress-bar mode through SetDaqMode, SetDaqProgress and
 * HideDaqStatus. The StartedStopping flag carries a stop request from Trigger_Requested into later
 * TransferProgress updates. Preview updates fold captured records into Statistics, refresh the
 * selected graphics tab, and stop acquisition with an announcement on severe errors. Polling
 * updates first apply pending meter changes, then show one decoded record when the meter is idle.
 * Most accessors forward to ServiceLocator or PhoenixMeter, and the change events fan out to panel
 * handlers that the constructor subscribes.
 */
#define EXPORT_BUFFER_TO_DESKTOP

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using SharedLibrary;
using SharedLibrary.Dbt;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using PhoenixControlLibrary;
using PhoenixControlLibrary.Scaling;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.Windows.Media;

namespace PhoenixConnection
{
    public partial class MainWindow : RibbonWindow, ILocationAndSize
    {
        /// <summary>
        /// Dispatches each acquisition state. Begin and End refresh the status strip before calling
        /// Starting or Stopping. Restarting skips the strip and only calls Restarting.
        /// Trigger_Requested only updates the strip. The progress and waiting states pass the
        /// event's Progress through, and None is ignored. Any other state throws
        /// NotImplementedException. Begin and End pass 0.0 because SetDAQ_Status does not read
        /// progress for them.
        /// </summary>
        private void DAQ_StateChanged(object sender, DAQ_StateEventArgs e)
        {
            switch (e.DAQ_State)
            {
                case DAQ_State.Begin:
                    SetDAQ_Status(e.DAQ_State, 0.0);
                    Starting(sender);
                    return;

                case DAQ_State.Restarting:
                    Restarting(sender);
                    return;

                case DAQ_State.End:
                    SetDAQ_Status(e.DAQ_State, 0.0);
                    Stopping(sender);
                    return;

                case DAQ_State.Trigger_Requested:
                    SetDAQ_Status(e.DAQ_State, 0.0);
                    return;

                case DAQ_State.OverallProgress:
                case DAQ_State.TransferProgress:
                case DAQ_State.WaitingForSingleDataRecord:
                case DAQ_State.WaitingForTrigger:
                    SetDAQ_Status(e.DAQ_State, e.Progress);
                    return;

                case DAQ_State.None:
                    return;

                default:
                    throw new NotImplementedException("AcqProgress unknown state");

            }
        }

        /// <summary>
        /// Maps a state onto the status strip, and several cases chain with goto. Begin in snapshot
        /// mode sets the mode label, jumps to OverallProgress to enable the force trigger button,
        /// then jumps on to WaitingForTrigger for an indeterminate dark red bar. Begin on the
        /// high-speed channel goes straight to WaitingForTrigger, so the button stays disabled.
        /// Begin in any other mode hides the strip. Only TransferProgress uses the progress
        /// argument.
        /// </summary>
        private void SetDAQ_Status(DAQ_State type, double progress = 0.0)
        {
            switch (type)
            {
                case DAQ_State.End:
                    DAQ_Status.Visibility = Visibility.Collapsed;
                    ProgressBar.Value = 100.0;
                    return;

                case DAQ_State.Trigger_Requested:
                    // Sets the flag so later TransferProgress updates read "Stopping when finished
                    // Loading" instead of "Loading". Begin clears it again.
                    StartedStopping = true;
                    ForceTriggerButton.IsEnabled = false;
                    SetDaqProgress("Stopping");
                    return;

                case DAQ_State.Begin:
                    StartedStopping = false;
                    // Snapshot mode is tested before the high-speed channel, so the snapshot label
                    // wins if both report selected.
                    if (Meter.SnapshotMode_IsSelected)
                    {
                        SetDaqMode("Snapshot Mode", forceTrigger: true);
                        goto case DAQ_State.OverallProgress;
                    }
                    if (Meter.HighSpeedChannel_IsSelected)
                    {
                        // Example: WaitForTriggerEnabled with energy mode gives "Wait Trigger
                        // Energy"; without it, power mode gives "High-Speed Power". forceTrigger
                        // keeps its default of false here, so the force trigger button stays
                        // collapsed.
                        SetDaqMode((Meter.WaitForTriggerEnabled ? "Wait Trigger " : "High-Speed ") + (Meter.OperatingMode_IsEnergy ? "Energy" : "Power"));
                        goto case DAQ_State.WaitingForTrigger;
                    }
                    HideDaqStatus();
                    return;

                case DAQ_State.WaitingForSingleDataRecord:
                    SetDaqProgress("Loading", Brushes.Green);
                    return;

                case DAQ_State.WaitingForTrigger:
                    SetDaqProgress("Waiting for Trigger", Brushes.DarkRed);
                    return;

                // Enables the force trigger button, which SetDaqMode left disabled, then reuses
                // the waiting-for-trigger display.
                case DAQ_State.OverallProgress:
                    ForceTriggerButton.IsEnabled = true;
                    goto case DAQ_State.WaitingForTrigger;

                case DAQ_State.TransferProgress:
                    // Shows a determinate green bar at the given progress value, and disables the
                    // force trigger button while data transfers.
                    SetDaqProgress(StartedStopping ? "Stopping when finished Loading" : "Loading", Brushes.Green, progress);
                    ForceTriggerButton.IsEnabled = false;
                    break;

                // Leaves the strip unchanged; the restart work is done by Restarting, which
                // DAQ_StateChanged calls.
                case DAQ_State.Restarting:
                    break;
            }
        }

        /// <summary>
        /// Shows the status strip with a zeroed bar and the mode label. The force trigger button is
        /// visible only when the caller asks for it and the device firmware reports a force
        /// command. It always starts disabled until the OverallProgress state enables it.
        /// </summary>
        protected void SetDaqMode(string mode, bool forceTrigger = false)
        {
            ForceTriggerButton.Visibility = (Meter.Device.FirmwareVersion_HasForceCommand && forceTrigger ? Visibility.Visible : Visibility.Collapsed);
            ForceTriggerButton.IsEnabled = false;
            DAQ_Status.Visibility = Visibility.Visible;
            ProgressBar.Value = 0.0;
            DAQ_Mode.Text = mode;
        }

        /// <summary>
        /// Collapses the status strip and the force trigger button, zeroes the bar and disables the
        /// button, returning the strip to its idle state.
        /// </summary>
        protected void HideDaqStatus()
        {
            DAQ_Status.Visibility = Visibility.Collapsed;
            ForceTriggerButton.Visibility = Visibility.Collapsed;
            ProgressBar.Value = 0.0;
            ForceTriggerButton.Visibility = Visibility.Collapsed;
            ForceTriggerButton.IsEnabled = false;
        }

        /// <summary>
        /// Three overloads split on the arguments given. With a progress value the bar is
        /// determinate at that value. With only a colour the bar becomes indeterminate, with its
        /// value reset to zero. With text only the bar is left as it is, which lets
        /// Trigger_Requested relabel the strip to "Stopping" without disturbing the current bar.
        /// </summary>
        protected void SetDaqProgress(string status, Brush color, double progress)
        {
            DAQ_StatusText.Text = status;
            ProgressBar.IsIndeterminate = false;
            ProgressBar.Foreground = color;
            ProgressBar.Value = progress;
        }

        protected void SetDaqProgress(string status, Brush color)
        {
            DAQ_StatusText.Text = status;
            ProgressBar.IsIndeterminate = true;
            ProgressBar.Foreground = color;
            ProgressBar.Value = 0.0;
        }

        protected void SetDaqProgress(string status)
        {
            DAQ_StatusText.Text = status;
        }

        /// <summary>
        /// Handles each preview update. While the controller is waiting for a trigger, only the
        /// status strip is refreshed from the controller's state and progress. Otherwise the
        /// statistics and measurement panels are updated, error counts are checked, and the
        /// selected graphics tab is refreshed.
        /// </summary>
        private void PreviewBufferController_PreviewUpdate(PreviewBufferController controller)
        {
            if (controller.WaitForTriggerMode_IsActive)
            {
                SetDAQ_Status(controller.DAQ_State, controller.Progress);
                return;
            }

            try
            {
                // LPEM mode adds energy records incrementally. EnergyRecordsProcessed indexes the
                // next record not yet added, and the loop advances it until it equals the count.
                // Example: with 3 processed and 5 present, records 3 and 4 are added and the
                // counter ends at 5. The counter lives on the controller, so each record is
                // counted once across updates.
                if (controller.LPEM_Mode_IsSelected)
                {
                    UpdateLPEM_Status();
                    while (CaptureBuffer.EnergyRecords.Count > controller.EnergyRecordsProcessed)
                    {
                        var energyRecord = CaptureBuffer.EnergyRecords[controller.EnergyRecordsProcessed++];
                        Statistics.Add(energyRecord);
                    }
                    StatisticsPanel.UpdateStats();
                    MeasurementPanel.Add(Statistics);
                }
                else
                {
                    // Other modes reload the statistics from the whole capture buffer on every
                    // update rather than adding records incrementally.
                    Statistics.Load(CaptureBuffer);
                    StatisticsPanel.UpdateStats();
                    MeasurementPanel.Add(Statistics);

                    if (Meter.SelectedDataFields_HasPeriod)
                    {
                        // The period shown comes from the last record of the preview buffer, not
                        // of the capture buffer.
                        MeasurementPanel.AddPeriod(PreviewBuffer.Last.Period);
                    }
                }

                // SevereErrors gates both checks. Missing samples stop acquisition only when
                // StopOnMissingSamples is set, while impossible values always stop it. When both
                // apply, FatalErrorStopAndAnnounce runs once for each category in turn.
                if (Statistics.SevereErrors > 0)
                {
                    if ((Statistics.MissingSamples > 0) && StopOnMissingSamples)
                    {
                        FatalErrorStopAndAnnounce(FatalErrorCategory.MissingData);
                    }

                    if (Statistics.Impossible > 0)
                    {
                        FatalErrorStopAndAnnounce(FatalErrorCategory.CorruptDataIntegrity);
                    }
                }

                // Only the selected graphics tab is refreshed. Tuning receives the last capture
                // record, and only when the capture buffer is non-empty. Trend, histogram and
                // stability work from the preview buffer.
                switch ((GraphicsTabIndex)GraphicsPanel.SelectedIndex)
                {
                    case GraphicsTabIndex.Tuning:

                        if (CaptureBuffer.Count > 0)
                        {
                            TuningPanel.UpdatePosition(CaptureBuffer.Last);
                        }

                        break;

                    case GraphicsTabIndex.Trend:
                        AttachPreviewBuffer();
                        break;

                    case GraphicsTabIndex.Histogram:
                        RefreshHistogram(PreviewBuffer);
                        break;

                    case GraphicsTabIndex.Stability:
                        StabilityPanel.AttachCaptureBuffer(PreviewBuffer);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are written to the trace and swallowed, so one failed update does not
                // end the handling of later ones.
                Trace("UpdateAcquisitionStatus Exception: " + Ex.Message);
            }
        }

        private void ForceTriggerButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the request is sent, so the button cannot be pressed again until a
            // later OverallProgress state enables it.
            ForceTriggerButton.IsEnabled = false;
            Meter.ForceTrigger();
        }

        /// <summary>
        /// Waits 250 ms on the calling thread, then picks the message. A missing HasSensor flag is
        /// checked first, then a terminated acquisition thread, whose termination record is shown
        /// both as text and as hex. Any other case reports an unknown reason.
        /// </summary>
        public void AnnounceMeterTermination()
        {
            Thread.Sleep(250);
            string reason;

            if ((Meter.SystemStatus & SystemStatusFlags.HasSensor) == 0)
            {
                reason = "Sensor became disconnected";
            }
            else if (Meter.DataAcquisitionThread.WasTerminated)
            {
                reason = string.Format("Meter signaled error in data flags:\n{0}\n{1}", Meter.DataAcquisitionThread.TerminationRecord, Meter.DataAcquisitionThread.TerminationRecord.ToString_AsHex());
            }
            else
            {
                reason = "Unknown reason";
            }

            MessageBox.Show(reason, "Unexpected Termination of Data Acquisition", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void FatalErrorStopAndAnnounce(FatalErrorCategory category)
        {
            // Stops acquisition before announcing the error. Missing data opens the missing-data
            // dialog. Any other category exports the capture buffer to the desktop folder and
            // names both the category and that folder in a message box. Enabled controls are
            // refreshed last, after the dialog or message box is closed.
            Trace("FatalErrorStopAndAnnounce: {0}", category);

            Stop();

            if (category == FatalErrorCategory.MissingData)
            {
                AnnounceMissingData();
            }
            else
            {
                ExportBufferToDesktop(CaptureBuffer);
                MessageBox.Show(string.Format("Errors: {0}; buffer exported to desktop folder {1}", category, Pathnames.ExportDesktopFolderName), "Fatal Error Detected", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            UpdateEnabledControls();
        }

        private void AnnounceMissingData()
        {
            // The field guards against stacking dialogs, so a second call while one is open
            // returns at once.
            if (MissingDataWindow != null)
            {
                return;
            }

            MissingDataWindow = new MissingDataWindow();

            // ShowDialog is modal. The visibility handler clears the field when the window hides,
            // which allows a later call to show the dialog again.
            MissingDataWindow.IsVisibleChanged += MissingDataWindow_IsVisibleChanged;
            MissingDataWindow.ShowDialog();
        }

        private void MissingDataWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!MissingDataWindow.IsVisible)
            {
                MissingDataWindow = null;
            }
        }

        /// <summary>
        /// Handles each polling sample. Pending meter changes are applied first, even when the
        /// method then returns early. Nothing more happens while acquisition runs or when no sensor
        /// is reported. A record that cannot be decoded is ignored after the temperature status has
        /// been updated.
        /// </summary>
        [NoIo]
        private void PollingMeasurementUpdate(PollingData pollingData)
        {
            Meter_AutoUpdate();

            if (Meter.IsRunning || !pollingData.HasSensor)
            {
                return;
            }

            if (pollingData.HasTemperature)
            {
                SetTemperatureStatus(pollingData.SensorTemperature);
            }
            else
            {
                // Passing null clears the temperature status when the sensor reports no
                // temperature.
                SetTemperatureStatus(null);
            }

            var record = Meter.DecodePollingRecord(pollingData.DataRecord);
            if (record == null)
            {
                return;
            }

            if (!Meter.LPEM_Mode_IsSelected)
            {
                // LPEM mode skips the measurement panel for polled records; its values come from
                // energy records in the preview path instead.
                MeasurementPanel.Add(record);
            }

            switch ((GraphicsTabIndex)GraphicsPanel.SelectedIndex)
            {
                case GraphicsTabIndex.Tuning:
                    TuningPanel.UpdatePosition(record);
                    break;

                case GraphicsTabIndex.Stability:
                    StabilityPanel.UpdatePosition(record);
                    break;

                default:
                    break;
            }

            // The Condition flag of the decoded record drives the overtemperature indicator.
            SetOvertempStatus((record.Flags & MeasurementFlags.Condition) != 0);
        }

        /// <summary>
        /// Rebuilds statistics from scratch. It clears them, then adds either the capture buffer's
        /// energy records in LPEM mode or all capture records otherwise, and redraws the statistics
        /// panel.
        /// </summary>
        public void RefreshStatistics()
        {
            Statistics.Clear();

            if (Meter.LPEM_Mode_IsSelected)
            {
                Statistics.AddRange(CaptureBuffer.EnergyRecords.Data);
            }
            else
            {
                Statistics.AddRange(CaptureBuffer);
            }

            StatisticsPanel.UpdateStats();
        }

        public void RefreshHistogram(CaptureBuffer buffer)
        {
            HistogramPanel.AttachCaptureBuffer(buffer);
        }

        /// <summary>
        /// Applies meter changes that are still pending. GetAndClearPendingChanges returns the
        /// flags and resets them, so each change is handled once. Several flags can be set at the
        /// same time. Each is handled on its own, in the order range, wavelengths, trigger levels,
        /// then operating settings.
        /// </summary>
        private void Meter_AutoUpdate()
        {
            if (!Meter.HasSensor)
            {
                return;
            }

            var changes = Meter.GetAndClearPendingChanges();

            if (changes == PropertyChangedType.None)
            {
                return;
            }

            if ((changes & PropertyChangedType.Range) != 0)
            {
                InitializeRangeCombo();
            }

            if ((changes & PropertyChangedType.Wavelengths) != 0)
            {
                ReloadWavelengthCombo();
            }

            if ((changes & PropertyChangedType.TriggerLevels) != 0)
            {
                RefreshTriggerLevels();
            }

            if ((changes & PropertyChangedType.OperationSettingsChanged) != 0)
            {
                OperatingRange_SetValue(Meter.SelectedRange);
            }
        }

        /// <summary>
        /// With the Conditional attribute, calls to these four tracing methods, including the
        /// evaluation of their arguments, are dropped unless the matching symbol is defined where
        /// the call is compiled. Each method prefixes the format with a category tag.
        /// TraceStartStopExits uses the same "StartStop: " tag as TraceStartStop.
        /// </summary>
        [Conditional("TRACE_STATE")]
        public void TraceState(string fmt, params object[] args)
        {
            Trace("State: " + fmt, args);
        }

        [Conditional("TRACE_PREVIEW")]
        public void TracePreview(string fmt, params object[] args)
        {
            Trace("Preview: " + fmt, args);
        }

        [Conditional("TRACE_START_STOP")]
        public void TraceStartStop(string fmt, params object[] args)
        {
            Trace("StartStop: " + fmt, args);
        }

        [Conditional("TRACE_START_STOP_EXITS")]
        public void TraceStartStopExits(string fmt, params object[] args)
        {
            Trace("StartStop: " + fmt, args);
        }

        /// <summary>
        /// These accessors read ServiceLocator on every access and cache nothing, so each read sees
        /// the current registration.
        /// </summary>
        protected MainViewModel MainViewModel
        {
            get
            {
                return ServiceLocator.MainViewModel;
            }
        }

        public PhoenixMeter PhoenixMeter
        {
            get
            {
                return ServiceLocator.PhoenixMeter;
            }
        }

        public Meter Meter
        {
            get
            {
                return ServiceLocator.Meter;
            }
        }

        public Statistics Statistics
        {
            get
            {
                return ServiceLocator.Statistics;
            }
        }

        public Computations Computations
        {
            get
            {
                return ServiceLocator.Computations;
            }
        }

        /// <summary>
        /// CaptureBuffer, PollingThread and SelectedSensor return null, and SelectedSensorType
        /// returns NoSensor, when PhoenixMeter is null. PreviewBufferController and OperatingMode
        /// dereference PhoenixMeter without that check.
        /// </summary>
        public CaptureBuffer CaptureBuffer
        {
            get
            {
                return PhoenixMeter == null ? null : PhoenixMeter.CaptureBuffer;
            }
        }

        public CaptureBuffer PreviewBuffer
        {
            get
            {
                return PreviewBufferController == null ? null : PreviewBufferController.PreviewBuffer;
            }
        }

        public PreviewBufferController PreviewBufferController
        {
            get
            {
                return PhoenixMeter.PreviewBufferController;
            }
        }

        public PollingThread PollingThread
        {
            get
            {
                return PhoenixMeter == null ? null : PhoenixMeter.PollingThread;
            }
        }

        public Sensor SelectedSensor
        {
            get
            {
                return PhoenixMeter == null ? null : PhoenixMeter.SelectedSensor;
            }
        }

        public SensorType SelectedSensorType
        {
            get
            {
                return PhoenixMeter == null ? SensorType.NoSensor : PhoenixMeter.SelectedSensorType;
            }
        }

        public OperatingMode OperatingMode
        {
            get
            {
                return PhoenixMeter.OperatingMode;
            }
        }

        public void SetOperatingMode(OperatingMode newMode)
        {
            // The old mode is read before the assignment, so OperatingMode_Changed handlers
            // receive both the old and the new value.
            var oldMode = OperatingMode;
            PhoenixMeter.OperatingMode = newMode;
            OnOperatingModeChanged(oldMode, newMode);
        }

        /// <summary>
        /// Returns null unless the meter is open.
        /// </summary>
        private WavelengthsTable WavelengthsTable
        {
            get
            {
                return MeterIsOpen ? Meter.WavelengthsTable : null;
            }
        }

        public Notifier DbtNotification { get; protected set; }
        public PortManager PortManager { get; protected set; }
        /// <summary>
        /// Read by the preview handler to decide whether missing samples stop acquisition.
        /// </summary>
        public bool StopOnMissingSamples { get; set; }

        /// <summary>
        /// The title is the resource title, followed by version, configuration and ArgsText unless
        /// ConstantTitle is set. ArgsText starts each argument with a space, so arguments "-a -b"
        /// give " -a -b". The constructor parses the arguments before reading this property.
        /// </summary>
        public string MainTitle
        {
            get
            {
                string ret = PhoenixLibrary.Properties.Resources.MAIN_TITLE;

                if (!ConstantTitle)
                {
                    ret += " " + AssemblyProperties.AssemblyVersionString + AssemblyProperties.AssemblyConfiguration + ArgsText;
                }

                return ret;
            }
        }

        protected ErrorLogger ErrorLogger { get { return ServiceLocator.ErrorLogger; } }
        protected IPulseAnalysisSettingsService PulseAnalysisSettingsService { get { return ServiceLocator.PulseAnalysisSettingsService; } }

        #region Panels

        /// <summary>
        /// Panels are looked up through GraphicsPanel on each access.
        /// </summary>
        protected TrendPanel TrendPanel { get { return GraphicsPanel.TrendPanel; } }
        protected HistogramPanel HistogramPanel { get { return GraphicsPanel.HistogramPanel; } }
        protected TuningPanel TuningPanel { get { return GraphicsPanel.TuningPanel; } }
        protected StabilityPanel StabilityPanel { get { return GraphicsPanel.StabilityPanel; } }

        #endregion

        #region PhoenixPropertyChanged events (mostly delayed GUI updates)

        /// <summary>
        /// These events are raised only through the On* methods below. The null checks make raising
        /// with no subscribers a no-op.
        /// </summary>
        public event PhoenixPropertyChanged Meter_Changed;
        public event PhoenixPropertyChanged OperatingMode_Changed;
        public event PhoenixPropertyChanged Range_Changed;
        public event PhoenixPropertyChanged TriggerSettings_Changed;
        public event PhoenixPropertyChanged NumberResolution_Changed;

        public void OnMeterChanged(Meter oldMeter, Meter newMeter)
        {
            if (Meter_Changed != null)
            {
                Meter_Changed(this, new PhoenixPropertyChangedEventArgs(oldMeter, newMeter));
            }
        }

        public void OnOperatingModeChanged(object oldValue, object newValue)
        {
            if (OperatingMode_Changed != null)
            {
                OperatingMode_Changed(this, new PhoenixPropertyChangedEventArgs(oldValue, newValue));
            }
        }

        /// <summary>
        /// Range and number-resolution events pass the caller's sender through, while the other
        /// events pass the window itself.
        /// </summary>
        public void OnRangeChanged(object sender, double oldRange, double newRange)
        {
            if (Range_Changed != null)
            {
                Range_Changed(sender, new PhoenixPropertyChangedEventArgs(oldRange, newRange));
            }
        }

        public void OnNumberResolutionChanged(object sender, NumberResolutionOption oldOption, NumberResolutionOption newOption)
        {
            if (NumberResolution_Changed != null)
            {
                NumberResolution_Changed(sender, new PhoenixPropertyChangedEventArgs(oldOption, newOption));
            }
        }

        public void OnTriggerSettingsChanged(object oldValue, object newValue)
        {
            if (TriggerSettings_Changed != null)
            {
                TriggerSettings_Changed(this, new PhoenixPropertyChangedEventArgs(oldValue, newValue));
            }
        }
        #endregion

        /// <summary>
        /// Defaults are set before the arguments are parsed, which may override them: a 3000
        /// auto-restart delay, with auto-open enabled. The order matters, because the title and
        /// ForceSensorOrBufferIsQuad both read values that ParseCommandLineArgs sets. Any exception
        /// in setup goes to FatalErrorExit.
        /// </summary>
        public MainWindow()
        {
            ArgsText = "";
            AutoRestartDelay = 3000;
            AutoOpen = true;
            StartupActions = new List<Action>();
            SurpriseStopwatch = Stopwatch.StartNew();
            SurpriseLock = new object();
            KeyConverter = new KeyConverter();

            InitializeComponent();

            Thread.CurrentThread.Name = "UI";

            try
            {
                WindowExtensions.MainWindow = this;
                AssemblyProperties = new AssemblyProperties();
                ParseCommandLineArgs();
                Title = MainTitle;

                InitializeFixedCombos();
                InitializePanelCoordinators();

                MainViewModel.ForceSensorOrBufferIsQuad = ForceBeamPosition;

                // Meter events reach the window through the Invoke_ wrappers, while preview
                // updates are handled directly. TuningPanel.Stuff_Changed is subscribed to three
                // different change events.
                PreviewBufferController.PreviewUpdate += PreviewBufferController_PreviewUpdate;
                PhoenixMeter.MeterStatusChanged += Invoke_MeterStatusChanged;
                PhoenixMeter.DAQ_StateChanged += Invoke_DAQ_StateChanged;
                PhoenixMeter.MeasurementUpdate += Invoke_PollingMeasurementUpdate;

                TuningPanel.SizeChanged += MainViewModel.TuningPanel_SizeChanged;

                NumberResolution_Changed += StatisticsPanel.NumberResolution_Changed;

                Range_Changed += HistogramPanel.MainWindow_Range_Changed;
                NumberResolution_Changed += HistogramPanel.MainWindow_NumberResolution_Changed;

                NumberResolution_Changed += MeasurementPanel.SettingsChanged;

                Meter_Changed += TrendPanel.Meter_Changed;
                Range_Changed += TrendPanel.Range_Changed;
                OperatingMode_Changed += TrendPanel.OperatingMode_Changed;
                TriggerSettings_Changed += TrendPanel.TriggerSettings_Changed;

                Range_Changed += TuningPanel.Range_Changed;
                Meter_Changed += TuningPanel.Stuff_Changed;
                NumberResolution_Changed += TuningPanel.Stuff_Changed;
                OperatingMode_Changed += TuningPanel.Stuff_Changed;

                PortManager = new PortManager();

                DetailsWindow = new DetailsWindow();
                DetailsWindow.IsVisibleChanged += SystemInfo_VisibilityChanged;

                ErrorLogWindow = new ErrorLogWindow(ErrorLogger);
                ErrorLogWindow.IsVisibleChanged += ErrorLog_VisibilityChanged;

                TraceWindow = new TraceWindow(Meter);
                TraceWindow.IsVisibleChanged += IoTranscript_VisibilityChanged;
                // The trace logger writes into the trace window's own transcript buffer.
                TraceLogger.TranscriptBuffer = TraceWindow.TranscriptBuffer;

                ServiceLocator.PulseAnalysisSettingsService = new PulseAnalysisSettingsWindow();
            }
            catch (Exception Ex)
            {
                FatalErrorExit("MainWindow constructor exception", Ex);
            }
        }

        /// <summary>
        /// Each coordinator ties a panel to a grid row or column definition and reports layout
        /// changes through GridLayoutChanged. Statistics use the right column vertically, while
        /// measurements and graphics use rows horizontally.
        /// </summary>
        public void InitializePanelCoordinators()
        {
            StatisticsPanelCoordinator = new GridPanelCoordinatorVertical(StatisticsPanel, RightColumnDef, GridLayoutChanged);
            MeasurementsPanelCoordinator = new GridPanelCoordinatorHorizontal(MeasurementPanel, MeasurementRowDef, GridLayoutChanged);
            GraphicsPanelCoordinator = new GridPanelCoordinatorHorizontal(GraphicsPanel, GraphicsRowDef, GridLayoutChanged);
        }

        /// <summary>
        /// Reads each argument after args[0]. Every argument, known or not, is appended to
        /// ArgsText. Matching compares the lowercased argument, with exact options checked before
        /// prefix options. Values are cut from the original argument, so a filename keeps its case.
        /// Example: the delay prefix followed by "5000" sets AutoRestartDelay to 5000. A
        /// non-numeric delay makes int.Parse throw, which reaches the constructor's catch.
        /// </summary>
        public void ParseCommandLineArgs()
        {
            string[] args = Environment.GetCommandLineArgs();

            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                string lowerArg = arg.ToLower();

                ArgsText += " " + arg;

                if (lowerArg == CmdArgNoAutoOpen)
                {
                    AutoOpen = false;
                }
                else if (lowerArg == CmdArgForceBeamPos)
                {
                    ForceBeamPosition = true;
                }
                else if (lowerArg == CmdArgNoAutoRestart)
                {
                    AutoRestart = false;
                }
                else if (lowerArg == CmdArgAutoRestart)
                {
                    AutoRestart = true;
                }
                else if (lowerArg == CmdArgConstantTitle)
                {
                    ConstantTitle = true;
                }
                else if (lowerArg == CmdArgSuppressCannotOpen)
                {
                    SuppressCannotOpenMessage = true;
                }
                else if (lowerArg == CmdArgImportPrevious)
                {
                    // Imports are queued in StartupActions rather than run during construction.
                    StartupActions.Add(() => ImportPreviousFilename());
                }
                else if (lowerArg.StartsWith(CmdArgAutoRestartDelay))
                {
                    AutoRestartDelay = int.Parse(arg.Substring(CmdArgAutoRestartDelay.Length));
                }
                else if (lowerArg.StartsWith(CmdArgImport))
                {
                    string filename = arg.Substring(CmdArgImport.Length);
                    StartupActions.Add(() => ImportBufferData(filename));
                }
                else if (lowerArg.StartsWith(CmdArgCulture))
                {
                    string cultureName = arg.Substring(CmdArgCulture.Length);
                    // Sets the culture of the current thread only.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
                }
            }
        }

        /// <summary>
        /// Fills the combos that use fixed option lists, then the operating mode, range and launch
        /// dialog combos. The LaunchDialog selection handler is attached only after
        /// InitializeLaunchDialog has run.
        /// </summary>
        protected void InitializeFixedCombos()
        {
            AreaCorrectionDimension_Combo.Reload(AreaCorrectionDimensionOption.Options, null);
            TriggerEdge_Combo.Reload(TriggerSlopeOption.Options, null);
            TriggerSource_Combo.Reload(TriggerSourceOption.Options, null);
            LPEM_Trigger_Combo.Reload(LPEM_TriggerLevelOption.Options, null);
            NumberResolution_Combo.Reload(NumberResolutionOption.Options, null);
            AnalogOut_Combo.Reload(AnalogOutputLevelOption.Options, null);
            MeasurementChoice_Combo.Reload(MeasurementChoiceOption.Options, null);

            InitializeOperatingModeCombo();
            InitializeRangeCombo();
            InitializeLaunchDialog();

            LaunchDialog_Combo.SelectionChanged += LaunchDialog_SelectionChanged;
        }

        /// <summary>
        /// The selected units go to the global setting, the magnitude converter, the capture
        /// buffer, the trigger levels, the tuning and trend panels and the statistics panel. The
        /// measurement panel gets only the auxiliary units, and the statistics panel gets both.
        /// CaptureBuffer is dereferenced here, so PhoenixMeter must exist.
        /// </summary>
        protected void InitializeUnits(Units selectedUnits, Units auxUnits)
        {
            Units.SelectedUnits = selectedUnits;
            MagnitudeConverter.Units = selectedUnits;
            CaptureBuffer.SetUnits(selectedUnits);
            UpdateTriggerLevelUnits();
            TuningPanel.SetUnits(selectedUnits);
            TrendPanel.SetUnits(selectedUnits);
            MeasurementPanel.SetUnits(auxUnits);
            StatisticsPanel.SetUnits(selectedUnits, auxUnits);
        }
    }
}
