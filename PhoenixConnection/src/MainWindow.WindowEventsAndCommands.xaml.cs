/*
 * Restores the main window, its panels, the meter and the owned windows from the user settings
 * when the window loads, and writes the same values back and saves them when it closes. The load
 * path first defers `FirstTimeAction` through the dispatcher, which auto-opens a port and then
 * runs the queued startup actions. The command `CanExecute` handlers all read the predicate
 * properties built on `PhoenixMeter`, `Meter` and `MainViewModel`. `UpdateMeterControls`,
 * `ClearMeterControls` and `UpdateSensorControls` copy meter state or defaults into the controls
 * and finish in `UpdateEnabledControls`, which also makes WPF requery those commands.
 * Device-change notifications are registered when the window handle is created, and a 200 ms timer
 * drives the surprise-disconnect window and automatic reconnection.
 */
#region using


using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using PhoenixControlLibrary;

using PhoenixLibrary;
using PhoenixLibrary.ViewModels;

using SharedLibrary;
using SharedLibrary.Dbt;

using AboutWindow = PhoenixControlLibrary.AboutWindow;

#endregion using


namespace PhoenixConnection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: ILocationAndSize
    {
        #region GUI Events and interactions


        /// <summary>
        /// Restores persisted state in a fixed order: settings migration comes first so every later
        /// read sees migrated values, and the enablement and status refresh comes last, after every
        /// flag is in place. Any exception in the sequence is routed to `FatalErrorExit` with this
        /// handler's label.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // `Upgrade` copies user settings from the previous application version. Clearing
                // the flag makes that happen only once, but the cleared flag reaches disk only
                // when `Closing` calls `Save`.
                if (Properties.Settings.Default.FirstTimeAfterInstall)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.FirstTimeAfterInstall = false;
                }

                // Restore window state
                this.LoadLocationAndSize(Properties.Settings.Default.MainWinLocAndSize);
                MainGrid_LayoutState = Properties.Settings.Default.MainGridLayout;

                // Each of these settings objects is read back from the same property in
                // `MainWindow_Closing`, so the names here and there must stay paired.
                StatisticsPanel.Settings = Properties.Settings.Default.StatisticsSettings;
                Computations.BufferBounds.Settings = Properties.Settings.Default.SelectionCursors;
                MainViewModel.Settings = Properties.Settings.Default.ViewModelSettings;
                Computations.PulseAnalysisOptions.Settings = Properties.Settings.Default.PulseAnalysisOptions;
                PhoenixMeter.DataLogger.Settings = Properties.Settings.Default.DataLoggingSettings;

                // The port name is restored here because the deferred `FirstTimeAction` reads it
                // through `FindAndOpenSuitablePort`.
                PortManager.SelectedPortName = Properties.Settings.Default.SelectedPort;

                RibbonPanel.SelectedIndex = Properties.Settings.Default.SelectedRibbonTab;
                GraphicsPanel.SelectedIndex = Properties.Settings.Default.GraphicsPanelSelectedTabIndex;
                CommandHistory.RestoreSettings(Properties.Settings.Default.CommandHistory);
                CommandFavorites.RestoreSettings(Properties.Settings.Default.CommandFavorites);

                HistogramPanel.DecodeUserSettings(Properties.Settings.Default.HistogramSettings);

                // The stored integer is cast to the enum unchecked. If `GetOption` finds no
                // matching option and returns null, the combo falls back to the first entry in
                // `Options`, while `ValueFormatter.Resolution` keeps the cast value.
                ValueFormatter.Resolution = (NumberResolution)Properties.Settings.Default.NumberResolution;
                var resOption = NumberResolutionOption.GetOption(ValueFormatter.Resolution);
                NumberResolution_Combo.SelectedItem = resOption ?? NumberResolutionOption.Options[0];

                TuningPanel.ChartType = (TuningChartSubType) Properties.Settings.Default.TuningControlChartType;
                // The stored uint is the value that `Closing` takes from the selected
                // `MeasurementChoiceOption`, cast back to `MeasurementChoice`.
                MeasurementChoice_SetSelection((MeasurementChoice)Properties.Settings.Default.MeasurementPanelChoice);

                // The chained assignment sets the polling flag and the checkbox together.
                // `Closing` reads the flag back from the checkbox's `IsChecked.Value`, not from
                // `PollingThread`.
                MeterPollingCheckBox.IsChecked = PollingThread.Polling_Enabled = Properties.Settings.Default.EnablePollingThread;
                ContinuousUpdateCheckBox.IsChecked = PollingThread.Update_Enabled = Properties.Settings.Default.EnableContinuousUpdates;
                StopOnMissingSamples = Properties.Settings.Default.StopOnMissingSamples;

                Meter.UploadSequenceIDs = Properties.Settings.Default.UploadSequenceIDs;
                DataRecordBase.RetainBinary = Properties.Settings.Default.SaveBinaryData;
                // Sets the static record flag and mirrors it in the checkbox in one step.
                TimestampsAreSeqId_Checkbox.IsChecked = DataRecordBase.TimestampsAreSeqId = Properties.Settings.Default.TimestampsAreSeqId;
                MeasurementPanel.PeriodAsFrequency = Properties.Settings.Default.PeriodAsFrequency;
                MeasurementPanel.PeriodFiltered = Properties.Settings.Default.PeriodFiltered;

                // Starts with an empty auxiliary status text.
                SetAuxilliaryStatus("");

                // Own-Window restore window state
                TraceWindow.LoadLocationAndSize(Properties.Settings.Default.TranscriptWindowLocationAndSize);
                // Only the remembered open flag is restored here; no window is shown by this line.
                TraceWindow.WindowWasOpen = Properties.Settings.Default.TranscriptWindowIsOpen;

                ErrorLogWindow.LoadLocationAndSize(Properties.Settings.Default.ErrorWindowLocationAndSize);
                
                DetailsWindow.LoadLocationAndSize(Properties.Settings.Default.DetailsWindowLocAndSize);

                PulseAnalysisSettingsService.LoadLocationAndSize(Properties.Settings.Default.PulseAnalysisSettingsWindowLocAndSize);

                // The grid-sliders menu item is hidden on every load, whatever the saved state.
                View_GridSliders_MenuItem.Visibility = Visibility.Collapsed;

                StatisticsPanel.Clear();

                // Routes the trend panel's export request to the same `ExportBufferData` that
                // `ExportCommand_Execute` uses.
                TrendPanel.ExportBufferData += ExportBufferData;

                // `SystemEvents` is a static event source, so `Closing` unsubscribes this handler
                // to release the window's reference from it.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

                // Make sure the LPEM Power controls show the proper values
                ClearLPEM_Status();

                // Enablement and status are computed only after all flags and the port name above
                // have been applied.
                UpdateEnabledControls();
                UpdatePrimaryStatus();

                // Must do this after page has been rendered.
                Dispatcher.BeginInvoke(new Action(FirstTimeAction));

            }
            catch (Exception ex)
            {
                // Any failure while restoring settings ends the application through
                // `FatalErrorExit`.
                FatalErrorExit("MainWindow_Loaded Exception", ex);
            }
        }


        /// <summary>
        /// Runs once from the dispatcher queue after `Loaded`. Port auto-open happens only when
        /// `AutoOpen` is set. The startup actions then run in list order whether or not a port was
        /// opened.
        /// </summary>
        private void FirstTimeAction()
        {

            if (AutoOpen)
            {
                // Try the last-used port first; otherwise search the available ports for a suitable one.
               
                if ( ! FindAndOpenSuitablePort())
                {
                    // The user is only told no port was opened; there is no retry and the
                    // application continues without a meter.
                    AnnounceNoSuitablePortFound();
                }
            }

            if (StartupActions.Count > 0)
            {
                foreach (var item in StartupActions)
                {
                    item();
                }
            }
        }


        /// <summary>
        /// Informs the user that we weren't able to auto-open a port successfully.
        /// </summary>
        public void AnnounceNoSuitablePortFound()
        {
            // A modal OK-only information box whose title and text come from the library
            // resources.
            MessageBox.Show(PhoenixLibrary.Properties.Resources.NoSuitablePortFoundMessage,
                PhoenixLibrary.Properties.Resources.NoSuitablePortFoundTitle,
                MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Attempts to open a suitable port.  First, we see if the previously-selected one is available.
        /// If not, we ask the port manager for a qualified candidate port.
        /// </summary>
        public bool FindAndOpenSuitablePort()
        {
            // Makes at most two open attempts. For example, if the saved name is "COM3" and
            // opening fails, the manager is asked for a candidate with "COM3" passed in, and that
            // candidate is tried. If no name was saved, the first attempt uses a candidate found
            // with null, and the second call receives that candidate or null.
            string portName = PortManager.SelectedPortName;
            // The null test comes first, so the `IsNullOrWhiteSpace` call is short-circuited for a
            // null name.
            if (portName == null || portName.IsNullOrWhiteSpace())
            {
                Trace("Previously selected PortName not available");
                portName = PortManager.FindQualifiedCandidateName(null);
            }
            if (portName != null && TryOpenMeterPort(portName))
            {
                return true;
            }

            // The second search receives the name that just failed, or null when the first search
            // found nothing.
            portName = PortManager.FindQualifiedCandidateName(portName);
            if (portName != null && TryOpenMeterPort(portName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the device notifications before the meter shuts down, and shuts the meter down
        /// before any settings are collected. `InvokeSaveMeterSettings` is handed to the meter
        /// shutdown as a callback. Everything is persisted by the single `Save` at the end, so an
        /// exception part-way skips saving entirely and goes to `FatalErrorExit`.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (DbtNotification != null)
                {
                    DbtNotification.Unregister();
                }

                PhoenixMeter.Shutdown(InvokeSaveMeterSettings);
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

                if (DetailsWindow != null)
                {
                    DetailsWindow.Shutdown();
                }

                if (TraceWindow != null)
                {
                    TraceWindow.Shutdown();
                }

                if (ErrorLogWindow != null)
                {
                    ErrorLogWindow.Shutdown();
                }

                // Shuts down the persistent windows before their positions are read below.
                PersistentWindowViewModel.ShutdownAll();

                Properties.Settings.Default.SelectedSensorType = (int)SelectedSensorType;
                Properties.Settings.Default.MainWinLocAndSize = this.SaveLocationAndSize();
                Properties.Settings.Default.MainGridLayout = MainGrid_LayoutState;

                Properties.Settings.Default.TranscriptWindowLocationAndSize = TraceWindow.SaveLocationAndSize();
                Properties.Settings.Default.TranscriptWindowIsOpen = TraceWindow.WindowWasOpen;

                Properties.Settings.Default.ErrorWindowLocationAndSize = ErrorLogWindow.SaveLocationAndSize();

                Properties.Settings.Default.PulseAnalysisSettingsWindowLocAndSize = PulseAnalysisSettingsService.SaveLocationAndSize();

                Properties.Settings.Default.DetailsWindowLocAndSize = DetailsWindow.SaveLocationAndSize();

                Properties.Settings.Default.SelectionCursors = Computations.BufferBounds.Settings;
                Properties.Settings.Default.ViewModelSettings = MainViewModel.Settings;
                Properties.Settings.Default.PulseAnalysisOptions = Computations.PulseAnalysisOptions.Settings;
                Properties.Settings.Default.DataLoggingSettings = PhoenixMeter.DataLogger.Settings;

                Properties.Settings.Default.SelectedPort = PortManager.SelectedPortName;

                Properties.Settings.Default.StatisticsSettings = StatisticsPanel.Settings;
                Properties.Settings.Default.SelectedRibbonTab = RibbonPanel.SelectedIndex;
                Properties.Settings.Default.GraphicsPanelSelectedTabIndex = GraphicsPanel.SelectedIndex;
                Properties.Settings.Default.CommandHistory = CommandHistory.SaveSettings();
                Properties.Settings.Default.CommandFavorites = CommandFavorites.SaveSettings();
                Properties.Settings.Default.HistogramSettings = HistogramPanel.EncodeUserSettings();
                Properties.Settings.Default.NumberResolution = (int) ValueFormatter.Resolution;

                Properties.Settings.Default.TuningControlChartType = (int) TuningPanel.ChartType;
                // Assumes the combo's selected item is a `MeasurementChoiceOption`. Its `Value` is
                // stored as a uint and cast back to `MeasurementChoice` in `Loaded`.
                Properties.Settings.Default.MeasurementPanelChoice
                    = (uint)((MeasurementChoiceOption)MeasurementChoice_Combo.SelectedItem).Value;

                // `IsChecked` is a nullable bool. `.Value` works here because `Loaded` assigned
                // plain bool values to these checkboxes.
                Properties.Settings.Default.EnablePollingThread = MeterPollingCheckBox.IsChecked.Value;
                Properties.Settings.Default.EnableContinuousUpdates = ContinuousUpdateCheckBox.IsChecked.Value;
                Properties.Settings.Default.StopOnMissingSamples = StopOnMissingSamples;

                Properties.Settings.Default.UploadSequenceIDs = Meter.UploadSequenceIDs;
                Properties.Settings.Default.SaveBinaryData = DataRecordBase.RetainBinary;
                Properties.Settings.Default.TimestampsAreSeqId = DataRecordBase.TimestampsAreSeqId;
                Properties.Settings.Default.PeriodAsFrequency = MeasurementPanel.PeriodAsFrequency;
                Properties.Settings.Default.PeriodFiltered = MeasurementPanel.PeriodFiltered;

                // This one call writes every value above, plus the `FirstTimeAfterInstall` flag
                // cleared during load.
                Properties.Settings.Default.Save();

            }
            catch (Exception ex)
            {
                FatalErrorExit("MainWindow_Closing Exception", ex);
            }
        }

        /// <summary>
        /// Ends the application explicitly, so no other window left open keeps the process alive
        /// after the main window closes.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
        #endregion GUI Events and interactions


        #region Meter Interactions

        #region Command Predicates

        /// <summary>
        /// Command predicates. Every meter condition beyond `MeterIsOpen` is false while the meter
        /// is closed, except `MeterCanLoad` and `MeterCanOpen`, which are true then.
        /// `MeterCanStart` also requires that the view model is not running.
        /// </summary>
        protected bool BufferNonEmpty { get { return CaptureBuffer != null && CaptureBuffer.Count > 0; } }

        protected bool MeterIsOpen { get { return PhoenixMeter.IsOpen; } }
        protected bool MeterCanOpen { get { return ! MeterIsOpen; } }
        protected bool MeterHasSensor { get { return MeterIsOpen && Meter.HasSensor; } }
        protected bool MeterIsRunning { get { return MeterIsOpen && Meter.IsRunning; } }
        protected bool MeterCanStart { get { return MeterHasSensor && MainViewModel.IsNotRunning; } }
        protected bool MeterCanStop { get { return MeterIsRunning; } }
        protected bool MeterCanLoad { get { return ! MeterIsRunning; } }
        #endregion Command Predicates


        /// <summary>
        /// Clearing needs a stopped meter (or no meter) and a buffer holding at least one sample; a
        /// null buffer counts as empty.
        /// </summary>
        private void ClearCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanLoad && BufferNonEmpty;
        }

        private void CanExecute_IfMeterCanOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanOpen;
        }

        private void CanExecute_IfMeterIsOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterIsOpen;
        }

        private void CanExecute_IfMeterCanStart(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanStart;
        }

        private void CanExecute_IfMeterCanStop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanStop;
        }

        private void CanExecute_IfMeterCanLoad(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanLoad;
        }

        private void CanExecute_IfBufferNotEmpty(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BufferNonEmpty;
        }

        /// <summary>
        /// Zeroing follows the start rule and is refused for pyroelectric sensors.
        /// </summary>
        private void CanExecute_Zero(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanStart && !Meter.Sensor_IsPyro;
        }


        private void OpenCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenMeter();
        }


        private void CloseCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CloseMeter();
        }

        private void StartCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Start();
        }

        private void StopCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Stop();
        }

        private void ClearCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Clear();
        }

        private void ZeroCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ZeroMeter(true);
        }


        private void RestoreCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SystemRestore();
        }

        private void ImportCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ImportBufferData();
        }

        private void ExportCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBufferData();
        }

        private void ExportSettingsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportSettings();
        }

        private void ExportStatisticsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportStatistics();
        }

        private void ImportSettingsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ImportSettings();
        }

        private void CheckUpdates_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // When `Check` returns false, a launch-failure message is shown.
            if ( ! SharedLibrary.Updates.Check())
            {
                SharedLibrary.Updates.ShowUpdateLaunchFailure();
            }
        }

        private void Help_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PhoenixLibrary.Help.LaunchGeneralHelp();
        }

        private void HelpSnapshotSettings_Click(object sender, RoutedEventArgs e)
        {
            PhoenixLibrary.Help.LaunchSnapshotHelpTopic();
        }

        private void About_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The about dialog is modal, so this call returns only after it is closed.
            AboutWindow dlg = new AboutWindow();
            dlg.ShowDialog();
        }

        private void Exit_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // `Close` raises `MainWindow_Closing` (save) and then `MainWindow_Closed` (application
            // shutdown).
            Close();
        }

        /// <summary>
        /// `HasSensorNotRunning` is read before `MainViewModel.Update`, so every group below is
        /// gated on the view model's state from before this refresh. For example, with a PmPro
        /// sensor on the high-speed channel in energy mode and not running, the pulse group is
        /// enabled; once running, every `hasSensorNotRunning` group is disabled. The final requery
        /// makes WPF re-run the `CanExecute` handlers above.
        /// </summary>
        [NoIo]
        private void UpdateEnabledControls()
        {
            bool hasSensorNotRunning = MainViewModel.HasSensorNotRunning;

            MainViewModel.Update(CaptureBuffer);

            UpdateTriggerEnablement();

            // LPEM controls need an idle sensor, energy mode and LPEM mode all at once.
            MainViewModel.LPEM_Group_IsEnabled = hasSensorNotRunning && Meter.OperatingMode_IsEnergy && Meter.LPEM_Mode_IsSelected;
            MainViewModel.PulseGroup_IsEnabled = hasSensorNotRunning && Meter.HighSpeedChannel_IsSelected && Meter.OperatingMode_IsEnergy && Meter.Sensor_IsPmPro;
            // The period option depends only on true-energy mode, not on sensor or running state.
            MeasurementPanel.EnablePeriod = Meter.OperatingMode_IsTrueEnergy;
            MainViewModel.BufferCapacityIsEnabled = hasSensorNotRunning;
            // The preview buffer stays disabled whenever snapshot mode is on.
            PreviewBufferGroup.IsEnabled = hasSensorNotRunning && !Meter.SnapshotModeEnabled;

            // This overwrites the value that `SetHighSpeedMode_Checkbox` assigns, whenever it runs
            // after that method.
            MainViewModel.SnapshotGroup_IsEnabled = hasSensorNotRunning && Meter.Sensor_IsPmPro;

            AnalogOut_Combo.IsEnabled = hasSensorNotRunning && Meter.AnalogOutputAllowed;
            Speedup.IsEnabled = hasSensorNotRunning && Meter.SpeedupAllowed;
            Smoothing.IsEnabled = hasSensorNotRunning && Meter.SmoothingAllowed;

            DecimationPanel.IsEnabled = hasSensorNotRunning && Meter.HighSpeedChannel_IsSelected;

            UpdateTemperatureEnablement();

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Trigger enablement needs a sensor and the high-speed channel, but not an idle meter.
        /// External-trigger settings additionally need the external source, so they are never
        /// enabled while the general trigger settings are off.
        /// </summary>
        private void UpdateTriggerEnablement()
        {
            bool hasSensor = MainViewModel.HasSensor;

            MainViewModel.TriggerSettings_IsEnabled = hasSensor && Meter.HighSpeedChannel_IsSelected;
            MainViewModel.ExternalTriggerSettings_IsEnabled = MainViewModel.TriggerSettings_IsEnabled && Meter.TriggerSource_IsExternal;
        }

        /// <summary>
        /// Update all controls after a Connect 
        /// </summary>
        [DoesIo]
        private void UpdateMeterControls()
        {
            // Refreshes status and logging first. Field values are copied from the meter only
            // while it is open, and the refresh ends with `UpdateSensorControls` followed by
            // `UpdateEnabledControls`, so enablement is recomputed twice.
            UpdatePrimaryStatus();
            OnLoggingEnabledChanged();

            // The operating mode is shown even when no meter is open.
            OperatingMode_SetValue(Meter.OperatingMode);

            if (MeterIsOpen)
            {
                AreaCorrectionEnabledCheckbox.IsChecked = Meter.AreaCorrection_Enabled;
                AreaCorrectionDimension_SetValue(Meter.AreaCorrectionIsDiameter);
                AreaCorrectionValue.Text = ValueFormatter.FormatReal(Meter.AreaCorrectionValue);

                Speedup.IsChecked = Meter.Speedup_Enabled;
                Smoothing.IsChecked = Meter.SmoothingEnabled;

                GainEnabledCheckBox.IsChecked = Meter.GainCompensation_Enabled;
                GainFactor_TextBox.Text = ValueFormatter.FormatReal(Meter.GainCompensationFactor);

                uint rate = Meter.DecimationRate;
                DecimationRate_TextBox.Text = rate.ToString();
                DecimationEnabled.IsChecked = Meter.Decimation_Enabled;

                InitializeSpeedControls();

                UpdateTriggerLevel();
                TriggerSource_SetValue(Meter.TriggerSource);
                TriggerEdge_SetValue(Meter.TriggerSlope);
                TriggerDelay_TextBox.Text = ValueFormatter.Format(Meter.TriggerDelay);

                LPEM_Trigger_SetValue(Meter.TriggerLevel_LPEM);

                // Without fast energy, the pulse window box is disabled and blank.
                // `UpdateEnabledControls` never changes it, so this is its only enablement source.
                bool hasFastEnergy = Meter.HasFastEnergy;
                PulseMeasurementWindow_TextBox.IsEnabled = hasFastEnergy;
                PulseMeasurementWindow_TextBox.Text = hasFastEnergy ? ValueFormatter.Format(Meter.MeasurementWindow) : "";
                BufferCapacity_TextBox.SetText(Meter.Capacity.ToString());

                PreTrigger_TextBox.SetText(Meter.PreTrigger.ToString());
                ContinuousModeCheckBox.IsChecked = Meter.ContinuousMode;
                WaitForTriggerCheckBox.IsChecked = Meter.WaitForTriggerEnabled;

                SetSnapshotMode(Meter.SnapshotModeEnabled);

                // The preview values come from `PreviewBufferController`, not from the meter.
                PreviewBufferCapacity_TextBox.SetText(PreviewBufferController.Capacity.ToString());     
                PreviewBufferPeriod_TextBox.SetText(PreviewBufferController.Period.ToString());     

                AnalogOut_SetValue(Meter.AnalogOutputLevel);

                StopOnMissingSamples_Checkbox.IsChecked = StopOnMissingSamples;
                UploadSeqIds_Checkbox.IsChecked = Meter.UploadSequenceIDs;
                LogData_Checkbox.IsChecked = DataRecordBase.RetainBinary;
            }

            UpdateSensorControls();
            UpdateEnabledControls();
        }


        /// <summary>
        /// Set all the controls to default values of all sorts, when a meter isn't open.
        /// </summary>
        [NoIo]
        private void ClearMeterControls()
        {
            // Puts every meter-dependent control back to a fixed default: area correction and gain
            // 1.0, decimation 1, trigger delay 0, pulse window 100, preview capacity 1500, preview
            // period 0.5. The sequence-ID and data-logging checkboxes keep their application-wide
            // values instead of defaults.
            UpdatePrimaryStatus();

            CurrentMeterDescriptionTextBlock.Text = "";

            // The operating mode and area-correction dimension are still read from `Meter` while
            // it is closed.
            OperatingMode_SetValue(Meter.OperatingMode);

            AreaCorrectionEnabledCheckbox.IsChecked = false;
            AreaCorrectionDimension_SetValue(Meter.AreaCorrectionIsDiameter);
            AreaCorrectionValue.Text = ValueFormatter.FormatReal(1.0);

            Speedup.IsChecked = false;
            Smoothing.IsChecked = false;

            GainEnabledCheckBox.IsChecked = false;
            GainFactor_TextBox.Text = ValueFormatter.FormatReal(1.0);

            DecimationRate_TextBox.Text = 1.ToString();
            DecimationEnabled.IsChecked = false;

            TriggerSource_SetValue(TriggerSource.Internal);
            TriggerEdge_SetValue(TriggerSlope.Positive);
            TriggerDelay_TextBox.Text = ValueFormatter.Format(0U);

            LPEM_Trigger_SetValue(TriggerLevel_LPEM.Low);

            PulseMeasurementWindow_TextBox.Text = ValueFormatter.Format(100U);
            BufferCapacity_TextBox.Text = Meter.DefaultCapacity.ToString();

            ContinuousModeCheckBox.IsChecked = true;
            WaitForTriggerCheckBox.IsChecked = false;

            SnapshotModeCheckBox.IsChecked = false;

            PreviewBufferCapacity_TextBox.Text = 1500U.ToString();
            // `ToString` uses the current culture, so this shows "0,5" where the comma is the
            // decimal separator.
            PreviewBufferPeriod_TextBox.Text = 0.5.ToString();

            AnalogOut_SetValue(AnalogOutputLevel.Low);

            StopOnMissingSamples_Checkbox.IsChecked = false;
            UploadSeqIds_Checkbox.IsChecked = Meter.UploadSequenceIDs;
            LogData_Checkbox.IsChecked = DataRecordBase.RetainBinary;

            InitializeSpeedControls();
            // `ClearSensorGroup` also resets the title and the running status.
            ClearSensorGroup();
            SnapshotModeCheckBox.IsChecked = false;

            UpdateEnabledControls();
        }

        #region Sensor Controls

        [DoesIo]
        private void UpdateSensorControls()
        {
            // The sensor fields are filled only when an open meter reports a sensor. For example,
            // with a sensor whose `ModelName` is "X", the title becomes `MainTitle` + "  /  X".
            // Without a sensor, the group is cleared instead.
            UpdatePrimaryStatus();

            if (MeterIsOpen && Meter.HasSensor)
            {
                Title = MainTitle + "  /  " + SelectedSensor.ModelName;

                SensorTypeQual.Text = SelectedSensor.SensorTypeAndQualifier;
                SensorModel.Text = SelectedSensor.ModelName;
                SensorSerial.Text = SelectedSensor.SerialNumber;

                // If we wait to set this until the VM is using the sensor, it generates extra View updates
                // when they happen back-to-back, so explicitly tell it now.
                MainViewModel.SensorIsPyro = Meter.Sensor_IsPyro;
                MainViewModel.SensorIsQuad = Meter.Sensor_IsQuad;
                
                // The combos and speed controls are initialized after the pyro and quad flags have
                // been set on the view model.
                InitializeOperatingModeCombo();
                ReloadWavelengthCombo();
                InitializeRangeCombo();
                InitializeSpeedControls();
                InitializeTemperatureStatus();

                UpdateAmbientOffset();
                UpdateTriggerLevel();
            }
            else
            {
                ClearSensorGroup();
            }
            UpdateEnabledControls();
        }


        /// <summary>
        /// Clear all Sensor controls, usually in response to losing power.
        /// </summary>
        public void ClearSensorGroup()
        {
            // Resets the title and sensor text to "[None]" and clears the quad flag and
            // temperature display. It also sets the running status to false.
            Title = MainTitle;

            SensorTypeQual.Text = "[None]";
            SensorModel.Text = "[None]";
            SensorSerial.Text = "[None]";
            MainViewModel.SensorIsQuad = false;

            ClearTemperatureStatus();

            SetRunningStatus(false);
        }


        [NoIo]
        private void InitializeSpeedControls()
        {
            // High speed is tested first, so if both channel bits are set the high-speed branch
            // wins. If neither bit is set, the checkbox is left unchanged.
            MeasurementChannelFlags selectedChannel = Meter.SelectedChannel;
            bool isDualSpeed = Meter.IsDualSpeed;

            if ((selectedChannel & MeasurementChannelFlags.HighSpeed) != 0)
            {
                // On high speed, the checkbox is checked and locked when the meter allows only
                // high speed. On low speed, it is unchecked and can be toggled only on a
                // dual-speed meter.
                SetHighSpeedMode_Checkbox(true, ! Meter.OnlyHighSpeedAllowed);
            }
            else if ((selectedChannel & MeasurementChannelFlags.LowSpeed) != 0)
            {
                SetHighSpeedMode_Checkbox(false, isDualSpeed);
            }
        }



        [NoIo]
        private void SetHighSpeedMode_Checkbox(bool isChecked, bool isEnabled)
        {
            MainViewModel.HighSpeedMode_Checkbox_IsChecked = isChecked;
            // The chained assignment ties snapshot-group enablement to the checkbox, until
            // `UpdateEnabledControls` next sets it from its own rule.
            MainViewModel.HighSpeedMode_Checkbox_IsEnabled = MainViewModel.SnapshotGroup_IsEnabled = isEnabled;
        }

        #endregion Sensor Controls


        #region Sensor Temperature Status


        [NoIo]
        private void InitializeTemperatureStatus()
        {
            // `TryFindResource` returns null for a missing key, which leaves that tooltip empty.
            TemperatureEnabledToolTip = this.TryFindResource("TemperatureEnabledToolTip");
            TemperatureDisabledToolTip = this.TryFindResource("TemperatureDisabledToolTip");
            TemperatureInactiveToolTip = this.TryFindResource("TemperatureInactiveToolTip");

            UpdateTemperatureStatus();
        }

        /// <summary>
        /// Updates or clears the sensor temperature status
        /// </summary>
        [NoIo]
        private void UpdateTemperatureStatus()
        {
            // Despite its name, this resets the display: no overtemperature image, blank text,
            // then enablement is reapplied.
            SetOvertempStatus(false);
            SetTemperatureStatus(null);
            UpdateTemperatureEnablement();
        }


        /// <summary>
        /// Clears the sensor temperature status, ideally after receiving a query fail status.
        /// </summary>
        [NoIo]
        private void ClearTemperatureStatus()
        {
            SetOvertempStatus(false);
            SetTemperatureStatus();
            UpdateTemperatureEnablement();
        }


        [NoIo]
        public void UpdateTemperatureEnablement()
        {
            // Three styles: a sensor with temperature while running is grey with the disabled
            // tooltip; the same sensor while idle is black italic with the enabled tooltip; a
            // sensor without temperature is grey with the inactive tooltip and its text erased.
            if (Meter.SensorHasTemperature)
            {
                if (Meter.IsRunning)
                {
                    StatusTemperature.Foreground = Brushes.LightGray;
                    StatusTemperature.FontStyle = FontStyles.Normal;
                    StatusTemperature.ToolTip = TemperatureDisabledToolTip;
                }
                else
                {
                    StatusTemperature.Foreground = Brushes.Black;
                    StatusTemperature.FontStyle = FontStyles.Italic;
                    StatusTemperature.ToolTip = TemperatureEnabledToolTip;
                }
            }
            else
            {
                StatusTemperature.Foreground = Brushes.LightGray;
                StatusTemperature.FontStyle = FontStyles.Normal;
                StatusTemperature.ToolTip = TemperatureInactiveToolTip;

                SetTemperatureStatus();
            }
        }


        /// <summary>
        /// update the temperature display in the status bar, or erase it.
        /// </summary>
        [NoIo]
        private void SetTemperatureStatus(string temp = null)
        {
            // Null, empty or SCPI "not available" replies blank the text. Any other reply gets a
            // unit suffix, so "23.5" becomes "23.5 °C".
            if (string.IsNullOrEmpty(temp) || SCPI.IsNA(temp))
            {
                StatusTemperature.Text = "";
            }
            else
            {
                StatusTemperature.Text = temp + " °C";
            }
        }

        [NoIo]
        private void SetOvertempStatus(bool overTemp)
        {
            // Exactly one of the two temperature images is visible at a time.
            if (overTemp)
            {
                TooHotImage.Visibility = Visibility.Visible;
                NormalTemperatureImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                TooHotImage.Visibility = Visibility.Collapsed;
                NormalTemperatureImage.Visibility = Visibility.Visible;
            }
        }


        #endregion Sensor Temperature Status

        #region dbt Callbacks and attach/detach events
        /// <summary>
        /// Runs once the window's Win32 handle exists, before `Loaded`. The notifier registered
        /// here is unregistered first thing in `Closing`. The timer is only created and configured
        /// here; nothing here starts it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            DbtNotification = new Notifier(this);
            DbtNotification.Surprise += new Notifier.DbtEvent(Surprise_Notification);

            SurpriseTimer = new DispatcherTimer();
            // The arguments are days, hours, minutes, seconds and milliseconds, so each tick is
            // 200 ms.
            SurpriseTimer.Interval = new TimeSpan(0,0,0,0,200);
            SurpriseTimer.Tick += new EventHandler(SurpriseTimer_Tick);
        }

        /// <summary>
        /// Does nothing until a surprise-disconnect window exists, and otherwise refreshes its
        /// counters on every tick. Because the check runs every 200 ms, a reconnect fires on the
        /// first tick after `AutoRestartDelay` has passed, up to about 200 ms late.
        /// </summary>
        void SurpriseTimer_Tick(object sender, EventArgs e)
        {
            if(SurpriseDisconnectWindow == null)
            { 
                return;
            }

            SurpriseDisconnectWindow.Update(SurpriseStopwatch, SurpriseRemoveCount, SurpriseAttachCount, SurpriseReopenCount);

            if (CurrentPortReconnected && SurpriseStopwatch.ElapsedMilliseconds > AutoRestartDelay)
            {
                // Restarting the stopwatch makes any further reopen wait another full delay.
                // `BeginInvoke` runs `ReConnectMeter` after this tick handler returns rather than
                // inside it.
                SurpriseReopenCount++;
                SurpriseStopwatch.Restart();
                Dispatcher.BeginInvoke(new Action(ReConnectMeter));
            } 

        }
        #endregion dbt Callbacks and attach/detach events

        #endregion Meter Interactions

    }
}
