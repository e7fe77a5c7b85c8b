/*
 * Partial main-window logic that moves meter settings and capture-buffer data between the running
 * meter and files, and drives the start/stop cycle. Settings load and save each build a fresh
 * MeterSettingsSerializer from Meter, PreviewBufferController and ErrorLogger, and carry the three
 * scale managers' settings alongside it. Buffer import and export use file dialogs whose last
 * filename and filter index are kept in application settings, then hand the file to PhoenixMeter
 * and re-attach the capture buffer. Start prepares the meter and clears the buffer and statistics
 * before starting it, while Starting, Restarting and Stopping refresh statistics, measurements and
 * enabled controls as the run changes state.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Threading;
using PhoenixControlLibrary;
using PhoenixControlLibrary.Scaling;
using PhoenixLibrary;
using PhoenixLibrary.ImportExport;
using SharedLibrary;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Window = System.Windows.Window;
using Exception = System.Exception;


namespace PhoenixConnection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, ILocationAndSize
    {
        #region Private member variables
        bool StartedStopping;

        MissingDataWindow MissingDataWindow;

        public const string UnicodeSigma = "σ";
        public const string UnicodeMu = "μ";
        public const string UnicodeSquared = "²";
        public const string UnicodePI = "π";
        public const string UnicodeDegrees = "°";
        public const string Unicode_GE = "≥";
        public const string Unicode_LE = "≤";
        public const string Unicode_NE = "≠";
        public const string Unicode_PM = "±";

        object TemperatureEnabledToolTip;
        object TemperatureDisabledToolTip;
        object TemperatureInactiveToolTip;

        object SurpriseLock;

        DateTime SystemSleepStart;
        DateTime SystemSleepStop;

        ComboBox WavelengthCombo_ActiveCombo;
        KeyConverter KeyConverter;

        #endregion

        #region Protected member variables
        protected DetailsWindow DetailsWindow;
        protected TraceWindow TraceWindow;
        protected ErrorLogWindow ErrorLogWindow;

        protected GridPanelCoordinatorVertical StatisticsPanelCoordinator;
        protected GridPanelCoordinatorHorizontal MeasurementsPanelCoordinator;
        protected GridPanelCoordinatorHorizontal GraphicsPanelCoordinator;

        protected ComPortInfo CurrentPortProperties;
        protected SurpriseDisconnectWindow SurpriseDisconnectWindow;
        protected bool ReOpenPort;
        protected bool ReStartMeter;
        protected bool CurrentPortReconnected;
        protected DispatcherTimer SurpriseTimer;
        protected int SurpriseRemoveCount;
        protected int SurpriseAttachCount;
        protected int SurpriseReopenCount;
        protected Stopwatch SurpriseStopwatch;
        #endregion

        #region Public member variables
        public string ArgsText;
        public AssemblyProperties AssemblyProperties;

        /// <summary>
        /// The constants ending in a colon include that separator in the switch text itself.
        /// </summary>
        public const string CmdArgConstantTitle = "/constanttitle";
        public const string CmdArgImportPrevious = "/importprevious";
        public const string CmdArgSuppressCannotOpen = "/suppresscannotopen";
        public const string CmdArgTestCollectSynonyms = "/collectsynonyms";
        public const string CmdArgNoAutoRestart = "/noautorestart";
        public const string CmdArgAutoRestart = "/autorestart";
        public const string CmdArgForceBeamPos = "/forcebeampos";
        public const string CmdArgNoAutoOpen = "/noautoopen";
        public const string CmdArgAutoRestartDelay = "/autorestartdelay:";
        public const string CmdArgImport = "/import:";
        public const string CmdArgCulture = "/culture:";
        public const string CmdArgTestSerializerLoad = "/serializerload:";
        public const string CmdArgTestSerializerLoadAll = "/serializerloadall:";

        public bool SuppressCannotOpenMessage;
        public bool ConstantTitle;
        public bool AutoRestart;
        public int AutoRestartDelay;
        public bool ForceBeamPosition;
        public bool AutoOpen;
        public List<Action> StartupActions;

        public const int LayoutFieldCount = 3;
        public const string LayoutState_Separator = "; ";
        public const string ZeroBaseline = "None";
        #endregion
 
        #region Settings Load/Save

        /// <summary>
        /// Loads meter settings from filename and then applies the serializer's three scale-manager
        /// settings. A load failure is only logged, never rethrown. Snapshot mode is switched off
        /// only when the load returned normally but left the snapshot settings invalid.
        /// </summary>
        public void LoadSettingsFromFile(string filename)
        {
            var MeterSettingsSerializer = new MeterSettingsSerializer(Meter, PreviewBufferController, ErrorLogger);
            try
            {
                MeterSettingsSerializer.Load(filename);
                if (!Meter.SnapshotSettingsValid)
                    Meter.SnapshotModeEnabled = false;
            }
            catch (Exception e)
            {
                ErrorLogger.ReportError("Load Meter Settings Exception: {0}", e.Message);
            }
            // These calls run even when Load threw, so they receive whatever the serializer's
            // properties hold after a failed load.
            TrendPanel.ScaleManagerHorizontal.LoadSettings(MeterSettingsSerializer.ScaleManagerHorizontal_Settings);
            TrendPanel.ScaleManagerVertical.LoadSettings(MeterSettingsSerializer.ScaleManagerVertical_Settings);
            TuningPanel.ScaleManagerTuning.LoadSettings(MeterSettingsSerializer.ScaleManagerTuning_Settings);
        }

        /// <summary>
        /// Scale-manager settings are copied into the serializer before Save so they are written
        /// into the same file. A save failure is logged through ErrorLogger and not rethrown, so
        /// callers cannot tell that it failed.
        /// </summary>
        public void SaveSettingsToFile(string filename)
        {
            var MeterSettingsSerializer = new MeterSettingsSerializer(Meter, PreviewBufferController, ErrorLogger);
            MeterSettingsSerializer.ScaleManagerHorizontal_Settings = TrendPanel.ScaleManagerHorizontal.SaveSettings();
            MeterSettingsSerializer.ScaleManagerVertical_Settings = TrendPanel.ScaleManagerVertical.SaveSettings();
            MeterSettingsSerializer.ScaleManagerTuning_Settings = TuningPanel.ScaleManagerTuning.SaveSettings();
            try
            {
                MeterSettingsSerializer.Save(filename);
            }
            catch (Exception e)
            {
                ErrorLogger.ReportError("Save Meter Settings Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Because of [Conditional], calls to this method are removed at compile time unless
        /// LOAD_SAVE_METER_SETTINGS is defined where the call is compiled. The method body itself
        /// is still compiled.
        /// </summary>
        [Conditional("LOAD_SAVE_METER_SETTINGS")]
        private void SaveMeterSettings()
        {
            try
            {
                // The settings file is looked up per selected sensor. A null result means nothing
                // is saved.
                string settingsFilename = Pathnames.FindLoadFilename(SelectedSensor);

#region LoadSave settings
                if (settingsFilename != null)
                {
                    SaveSettingsToFile(settingsFilename);
                }
#endregion

            }
            catch (Exception e)
            {
                ErrorLogger.ReportError("Error while saving  settings: {0}", e.Message);
            }
        }

        /// <summary>
        /// A [Conditional] method cannot be used to create a delegate, so this plain wrapper is the
        /// form that can be passed as an Action. When LOAD_SAVE_METER_SETTINGS is undefined here,
        /// its body does nothing.
        /// </summary>
        private void InvokeSaveMeterSettings()
        {
            SaveMeterSettings();
        }

        /// <summary>
        /// Uses the same compile-time gating as SaveMeterSettings. A null filename leaves the
        /// current settings untouched. Errors thrown outside LoadSettingsFromFile's own catch are
        /// reported here.
        /// </summary>
        [Conditional("LOAD_SAVE_METER_SETTINGS")]
        private void LoadMeterSettings()
        {
            try
            {
                string settingsFilename = Pathnames.FindLoadFilename(SelectedSensor);

#region LoadSave settings
                if (settingsFilename != null)
                {
                    LoadSettingsFromFile(settingsFilename);
                }
#endregion

            }
            catch (Exception e)
            {
                ErrorLogger.ReportError("Error while loading settings: {0}", e.Message);
            }
        }

        /// <summary>
        /// Asks for a .phocon target, starting from the last import or export path, then remembers
        /// the choice and saves. Cancelling the dialog changes nothing.
        /// </summary>
        public void ExportSettings()
        {
            string startingPoint = Properties.Settings.Default.PreviousImportExportSettingsFilename;

            if(String.IsNullOrWhiteSpace(startingPoint))
            {
                // The fallback has no folder part, so it gives the dialog no real initial
                // directory and only pre-fills the file name box.
                startingPoint = "LabMaxPro Settings";
            }

            var dialog = new Microsoft.Win32.SaveFileDialog()
                             {
                                 Title = "Export Settings To File",
                                 InitialDirectory = System.IO.Path.GetDirectoryName(startingPoint),
                                 CheckPathExists = true,
                                 FileName = startingPoint,
                                 Filter = "PHOCON Files (*.phocon)|*.phocon",
                                 DefaultExt = ".phocon",
                                 AddExtension = true,
                             };
            if (dialog.ShowDialog() == true)
            {
                // The path is stored before saving, so it is remembered even if SaveSettingsToFile
                // logs a failure.
                Properties.Settings.Default.PreviousImportExportSettingsFilename = dialog.FileName;
                SaveSettingsToFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Works like ExportSettings but with an open dialog. After loading, UpdateMeterControls
        /// makes the UI show the loaded values, which LoadSettingsFromFile does not do itself.
        /// </summary>
        public void ImportSettings()
        {
            string startingPoint = Properties.Settings.Default.PreviousImportExportSettingsFilename;

            if(String.IsNullOrWhiteSpace(startingPoint))
            {
                startingPoint = "LabMaxPro Settings";
            }

            var dialog = new Microsoft.Win32.OpenFileDialog()
                             {
                                 Title = "Import Settings From File",
                                 InitialDirectory = System.IO.Path.GetDirectoryName(startingPoint),
                                 CheckPathExists = true,
                                 FileName = startingPoint,
                                 Filter = "PHOCON Files (*.phocon)|*.phocon",
                                 DefaultExt = ".phocon",
                                 AddExtension = true,
                             };
            if (dialog.ShowDialog() == true)
            {
                Properties.Settings.Default.PreviousImportExportSettingsFilename = dialog.FileName;
                LoadSettingsFromFile(dialog.FileName);
                UpdateMeterControls();
            }
        }

        #endregion

        #region Export Statistics

        public void ExportStatistics()
        {
            StatisticsPanel.ExportReport();
        }

        #endregion

        #region Import Export buffer

        /// <summary>
        /// Dialog front end for the filename overload. It also falls back to the default buffer
        /// path when the remembered file no longer exists, which matters because CheckFileExists
        /// would otherwise reject the pre-filled name.
        /// </summary>
        private void ImportBufferData()
        {
            // Import and export share one filter-index setting, so the file type chosen in one
            // dialog is preselected in the other. Win32 dialog filter indexes start at 1.
            int filterIndex = Properties.Settings.Default.ExportFilterIndex;
            string lastFilename = Properties.Settings.Default.PreviousImportFilename;

            if (String.IsNullOrWhiteSpace(lastFilename) || !System.IO.File.Exists(lastFilename))
            {
                lastFilename = Pathnames.ImportExportBufferDefault;
            }

            var dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Title = "Import Capture Buffer from File",
                    InitialDirectory = System.IO.Path.GetDirectoryName(lastFilename), 
                    CheckPathExists = true,
                    FileName = lastFilename,
                    CheckFileExists = true,
                    Multiselect = false,
                    Filter = "Comma-Separated Files (*.csv)|*.csv|Tab-Separated Files (*.tsv)|*.tsv|Tab-Separated Files (*.txt)|*.txt|All Files (*.*)|*.*",
                    FilterIndex = filterIndex,
                    DefaultExt = ImporterExporter.DefaultExtension,
                    AddExtension = true,
                };
            if (dialog.ShowDialog() == true)
            {
                ImportBufferData(dialog.FileName);
                // The overload already stored this filename before trying the import, so a failed
                // import still leaves it remembered.
                Properties.Settings.Default.PreviousImportFilename = dialog.FileName;
                Properties.Settings.Default.ExportFilterIndex = dialog.FilterIndex;
            }
        }

        /// <summary>
        /// Records filename as the last import before trying it, so a file that fails is still
        /// offered next time. On an exception an error box is shown and the return skips
        /// AttachCaptureBuffer and UpdateEnabledControls, while leaving the using block still ends
        /// the busy display.
        /// </summary>
        private void ImportBufferData(string filename)
        {
            Properties.Settings.Default.PreviousImportFilename = filename;

            using (new ShowBusyUntilIdle(this))
            {
                try
                {
                    PhoenixMeter.Import(filename);
                }
                catch (Exception e)
                {
                    this.ShowError(e.Message, "Exception during file Import"); return;
                }

                AttachCaptureBuffer();
                UpdateEnabledControls();
            }
        }

        /// <summary>
        /// Re-imports the remembered file without a dialog, with the same error handling as the
        /// filename overload.
        /// </summary>
        private void ImportPreviousFilename()
        {
            ImportBufferData(Properties.Settings.Default.PreviousImportFilename);
        }

        private void ExportBufferData()
        {
            bool sampleSelectedDataOnly = false;
            // When trend cursors are visible the user chooses selection only (Yes), the whole
            // buffer (No) or abort (Cancel). Any result other than Yes or Cancel exports the whole
            // buffer.
            if (TrendPanel.CursorsVisible)
            {
                var messageBoxResult = System.Windows.MessageBox.Show(
                    "You have a selection active in the Trend panel. Do you wish to export all of the data in the capture buffer or just the data in the selected region?\n\n" +
                    "Click Yes to export only the data in the selected region.\n\n" +
                    "Click No to export all the data in the buffer.\n\n" +
                    "Click Cancel to cancel the request. ", 
                    "Export Selection Only Or Entire Buffer?",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Cancel)
                    return;
                sampleSelectedDataOnly = messageBoxResult == MessageBoxResult.Yes;

            }

            int filterIndex = Properties.Settings.Default.ExportFilterIndex;
            string lastFilename = Properties.Settings.Default.PreviousExportFilename;


            // Unlike import, the remembered export name is kept even when its file is gone,
            // because export writes a new file.
            if (String.IsNullOrWhiteSpace(lastFilename))
            {
                lastFilename = Pathnames.ImportExportBufferDefault;
            }

            var dialog = new ExportDialog()
            {
                Title = "Export Capture Buffer to File",
                InitialDirectory =  System.IO.Path.GetDirectoryName(lastFilename),
                FileName = lastFilename,
                FilterIndex = filterIndex,
            };

            if (dialog.ShowDialog() == true)
            {
                Properties.Settings.Default.PreviousExportFilename = dialog.FileName;
                Properties.Settings.Default.ExportFilterIndex = dialog.FilterIndex;
                using (new ShowBusyUntilIdle(this))
                {
                    try
                    {
                        // TrueFileNameWithCorrectExtension is what gets written, while
                        // dialog.FileName is what was remembered above.
                        PhoenixMeter.Export(dialog.TrueFileNameWithCorrectExtension, sampleSelectedDataOnly);
                    }
                    catch (PhoenixLibrary.ImportExport.Exception e)
                    {
                        this.ShowError(e.Message, "Error during file Export");
                        return;
                    }
                    catch (Exception e)
                    {
                        this.ShowError(e.Message, "Exception during file Export");
                        return;
                    }
                }
                // Reached only after a successful export.
                TrendPanel.RefreshBufferFilename();
            }
        }

        protected void ShowError(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Calls to this helper are removed unless EXPORT_BUFFER_TO_DESKTOP is defined. Any
        /// exception from the export is discarded, so the caller never sees it.
        /// </summary>
        [Conditional("EXPORT_BUFFER_TO_DESKTOP")]
        public static void ExportBufferToDesktop(CaptureBuffer Buffer)
        {
            try
            {
                new Exporter(Pathnames.ExportBufferToDesktopUniqueFilename(), Buffer).Export(false);
            }
            catch (Exception)
            {
            }
        }

        #endregion


        #region Start/Stop

        /// <summary>
        /// The order matters: the meter is prepared, the buffer is cleared and re-attached, and
        /// statistics are cleared before PhoenixMeter.Start, so the new run begins on empty data.
        /// If any step throws, the error is logged and UpdateEnabledControls is skipped, so control
        /// states stay as they were.
        /// </summary>
        public void Start()
        {
            StartButton.Focus();

            try
            {
                PhoenixMeter.PrepareToStart();
                CaptureBuffer.Clear();
                AttachCaptureBuffer();

                StatisticsPanel.ClearStats();

                PhoenixMeter.Start();
            }
            catch (Exception e)
            {
                ErrorLogger.ReportError("Error Starting Meter: {0}", e.Message);
                return;
            }

            UpdateEnabledControls();
        }

        /// <summary>
        /// Only asks the meter to stop. The UI cleanup for the end of a run is in Stopping, not
        /// here.
        /// </summary>
        public void Stop()
        {
            PhoenixMeter.Stop();
        }

        /// <summary>
        /// Outside snapshot mode, the statistics and trend zoom are reset, and the buffer is also
        /// detached when the high-speed channel is selected. In snapshot mode both are kept. LPEM
        /// status is cleared in every case.
        /// </summary>
        protected void Starting(object sender)
        {
            SetRunningStatus(true);
            if (!Meter.SnapshotMode_IsSelected)
            {
                if (Meter.HighSpeedChannel_IsSelected)
                    DetachBuffer();
                StatisticsPanel.ClearStats();
                TrendPanel.ResetZoom();
            }

            ClearLPEM_Status();
        }

        /// <summary>
        /// Between runs, the finished buffer's statistics are loaded, shown and added to
        /// MeasurementPanel before the buffer is re-attached for the next run.
        /// </summary>
        protected void Restarting(object sender)
        {
            Statistics.Load(CaptureBuffer);
            StatisticsPanel.UpdateStats();
            MeasurementPanel.Add(Statistics);

            AttachCaptureBuffer();
        }

        /// <summary>
        /// In snapshot mode, statistics are loaded from the buffer and recorded once here, as
        /// Restarting does for other runs. In every mode the buffer is re-attached, statistics and
        /// histogram are refreshed, and the measurement panel is stopped before controls are
        /// updated, and SetRunningStatus(false) comes last.
        /// </summary>
        protected void Stopping(object sender)
        {

            if (Meter.SnapshotMode_IsSelected)
            {
                Statistics.Load(CaptureBuffer);
                StatisticsPanel.UpdateStats();
                MeasurementPanel.Add(Statistics);
            }

            AttachCaptureBuffer();
            ClearLPEM_Status();

            RefreshStatistics();
            RefreshHistogram(CaptureBuffer);

            MeasurementPanel.Stop();
            Thread.Yield(); Thread.Sleep(100); Thread.Yield(); // give any Measurements BeginInvokes trying to update to finish before setting Start Enabled
            UpdateEnabledControls();

            SetRunningStatus(false);

            // The terminated acquisition thread is announced through BeginInvoke, so the
            // announcement runs after this handler returns instead of blocking it.
            if (Meter.DAQ_Thread_WasTerminated)
                Dispatcher.BeginInvoke(new Action(AnnounceMeterTermination));
        }

        /// <summary>
        /// Marshals the state-change event onto the UI thread and waits for it. Dispatcher.Invoke
        /// throws TaskCanceledException when the queued operation is aborted, such as during
        /// shutdown, and that exception is ignored here so late events do not fail the caller.
        /// </summary>
        protected void Invoke_DAQ_StateChanged(object sender, DAQ_StateEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(new Action<object, DAQ_StateEventArgs>(DAQ_StateChanged), sender, e);
            }
            catch (TaskCanceledException)
            {
            }
        }

#endregion

    }
}
