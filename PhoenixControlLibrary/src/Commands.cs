/*
 * Defines the application's routed UI commands and decides, on every query, whether each is
 * enabled and what it runs. Enablement is derived from meter and view-model state reached through
 * ServiceLocator, and nothing is cached here. Most execute handlers forward to static Action
 * properties that the host must assign before the commands are used; the update, help and about
 * handlers act directly. The status properties build on one another: MeterCanStart needs
 * MeterHasSensor, which needs MeterIsOpen.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    public static class Commands
    {
        /// <summary>
        /// The static constructor runs before any member of the class is first used, so every
        /// command property is already non-null when read. Each command gets its display text, a
        /// name and this class as owner.
        /// </summary>
        static Commands()
        {
            Open = new RoutedUICommand("Open", "Open", typeof(Commands));
            Close = new RoutedUICommand("Close", "Close", typeof(Commands));
            Start = new RoutedUICommand("Start", "Start", typeof(Commands));
            Stop = new RoutedUICommand("Stop", "Stop", typeof(Commands));
            Step = new RoutedUICommand("Step", "Step", typeof(Commands));
            Clear = new RoutedUICommand("Clear", "Clear", typeof(Commands));
            Zero = new RoutedUICommand("Zero", "Zero", typeof(Commands));
            Restore = new RoutedUICommand("Restore", "Restore", typeof(Commands));
            Import = new RoutedUICommand("Import", "Import", typeof(Commands));
            Export = new RoutedUICommand("Export", "Export", typeof(Commands));
            ImportSettings = new RoutedUICommand("Import System Settings", "ImportSettings", typeof(Commands));
            ExportSettings = new RoutedUICommand("Export System Settings", "ExportSettings", typeof(Commands));
            ExportStatistics = new RoutedUICommand("Export Statistics", "ExportStatistics", typeof(Commands));
            ShowErrorLog = new RoutedUICommand("Show Error Log", "ShowErrorLog", typeof(Commands));
            HideErrorLog = new RoutedUICommand("Hide Error Log", "HideErrorLog", typeof(Commands));
            ShowIoTranscript = new RoutedUICommand("Show IO Transcript", "ShowIoTranscript", typeof(Commands));
            HideIoTranscript = new RoutedUICommand("Hide IO Transcript", "HideIoTranscript", typeof(Commands));
            CheckUpdates = new RoutedUICommand("Check For Updates", "CheckUpdates", typeof(Commands));
            Help = new RoutedUICommand("Help", "Help", typeof(Commands));
            About = new RoutedUICommand("About", "About", typeof(Commands));
            Exit = new RoutedUICommand("Exit", "Exit", typeof(Commands));
        }

        public static RoutedUICommand Open { get; }
        public static RoutedUICommand Close { get; }
        public static RoutedUICommand Start { get; }
        public static RoutedUICommand Stop { get; }
        public static RoutedUICommand Step { get; }
        public static RoutedUICommand Clear { get; }
        public static RoutedUICommand Zero { get; }
        public static RoutedUICommand Restore { get; }
        public static RoutedUICommand Import { get; }
        public static RoutedUICommand Export { get; }
        public static RoutedUICommand ImportSettings { get; }
        public static RoutedUICommand ExportSettings { get; }
        public static RoutedUICommand ExportStatistics { get; }
        public static RoutedUICommand ShowErrorLog { get; }
        public static RoutedUICommand HideErrorLog { get; }
        public static RoutedUICommand ShowIoTranscript { get; }
        public static RoutedUICommand HideIoTranscript { get; }
        public static RoutedUICommand CheckUpdates { get; }
        public static RoutedUICommand Help { get; }
        public static RoutedUICommand About { get; }
        public static RoutedUICommand Exit { get; }
        
        /// <summary>
        /// Resolved through ServiceLocator on every access, so whatever instance the locator holds
        /// at query time is the one consulted.
        /// </summary>
        static MainViewModel MainViewModel => ServiceLocator.MainViewModel;

        static PhoenixMeter PhoenixMeter => ServiceLocator.PhoenixMeter;
        /// <summary>
        /// Reached through PhoenixMeter, so a null PhoenixMeter makes this throw; BufferNonEmpty
        /// guards only against a null CaptureBuffer.
        /// </summary>
        static CaptureBuffer CaptureBuffer => PhoenixMeter.CaptureBuffer;
        static Meter Meter => PhoenixMeter.Meter;

        
        /// <summary>
        /// Each execute handler invokes one of these without a null check. An action that was never
        /// assigned throws NullReferenceException when its command runs.
        /// </summary>
        public static Action OpenMeterAction { get; set; }
        public static Action CloseMeterAction { get; set; }
        public static Action StartAction { get; set; }
        public static Action StopAction { get; set; }
        public static Action ClearAction { get; set; }
        public static Action<bool> ZeroMeterAction { get; set; }
        public static Action SystemRestoreAction { get; set; }
        public static Action ImportBufferDataAction { get; set; }
        public static Action ExportBufferDataAction { get; set; }
        public static Action ExportSettingsAction { get; set; }
        public static Action ExportStatisticsAction { get; set; }
        public static Action ImportSettingsAction { get; set; }
        public static Action ExitAction { get; set; }

        // Good candidates for ServiceLocator.

        public static bool BufferNonEmpty => CaptureBuffer is not null && CaptureBuffer.Count > 0;

        /// <summary>
        /// Every other meter status below starts from this. It is read live from PhoenixMeter on
        /// each CanExecute query.
        /// </summary>
        public static bool MeterIsOpen => PhoenixMeter.IsOpen;
        public static bool MeterCanOpen => !MeterIsOpen;
        /// <summary>
        /// The &amp;&amp; short-circuits, so Meter is not touched while the meter is closed.
        /// </summary>
        public static bool MeterHasSensor => MeterIsOpen && Meter.HasSensor;
        public static bool MeterIsRunning => MeterIsOpen && Meter.IsRunning;
        /// <summary>
        /// Start needs an open meter with a sensor and a view model that reports it is not running.
        /// An open meter without a sensor gives false.
        /// </summary>
        public static bool MeterCanStart => MeterHasSensor && MainViewModel.IsNotRunning;
        public static bool MeterCanStop => MeterIsRunning;
        /// <summary>
        /// True whenever the meter is closed, because MeterIsRunning needs MeterIsOpen. A closed
        /// meter therefore always allows loading.
        /// </summary>
        public static bool MeterCanLoad => !MeterIsRunning;
        

        private static void ClearCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clear needs both an idle meter and captured data. Example: a closed meter with 10
            // buffered samples gives true; a running meter with 10 samples gives false.
            e.CanExecute = MeterCanLoad && BufferNonEmpty;
        }

        // Good candidates for single use methods.

        private static void CanExecute_IfMeterCanOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanOpen;
        }

        private static void CanExecute_IfMeterIsOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterIsOpen;
        }

        private static void CanExecute_IfMeterCanStart(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanStart;
        }

        private static void CanExecute_IfMeterCanStop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanStop;
        }

        private static void CanExecute_IfMeterCanLoad(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MeterCanLoad;
        }

        private static void CanExecute_IfBufferNotEmpty(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = BufferNonEmpty;
        }

        private static void CanExecute_Zero(object sender, CanExecuteRoutedEventArgs e)
        {
            // Zero follows Start's conditions and also excludes pyro sensors. Sensor_IsPyro is
            // read only after MeterCanStart is true, so the meter is open and has a sensor by
            // then.
            e.CanExecute = MeterCanStart && !Meter.Sensor_IsPyro;
        }

        private static void OpenCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenMeterAction();
        }

        private static void CloseCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            CloseMeterAction();
        }

        private static void StartCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StartAction();
        }

        private static void StopCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StopAction();
        }

        private static void ClearCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ClearAction();
        }

        private static void ZeroCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Always passes true to the zero action; the handler offers no other value.
            ZeroMeterAction(true);
        }

        private static void RestoreCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            SystemRestoreAction();
        }

        private static void ImportCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ImportBufferDataAction();
        }

        private static void ExportCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportBufferDataAction();
        }

        private static void ExportSettingsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportSettingsAction();
        }

        private static void ExportStatisticsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExportStatisticsAction();
        }

        private static void ImportSettingsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ImportSettingsAction();
        }

        private static void CheckUpdates_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Updates.Check reporting false is the only case that shows the launch-failure
            // message.
            if (!Updates.Check())
                Updates.ShowUpdateLaunchFailure();
        }

        private static void Help_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PhoenixLibrary.Help.LaunchGeneralHelp();
        }

        /// <summary>
        /// This is a plain click handler taking RoutedEventArgs, not a command Executed handler.
        /// </summary>
        private static void HelpSnapshotSettings_Click(object sender, RoutedEventArgs e)
        {
            PhoenixLibrary.Help.LaunchSnapshotHelpTopic();
        }

        private static void About_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow();
            // ShowDialog is modal and blocks this handler until the About window closes.
            aboutWindow.ShowDialog();
        }

        private static void Exit_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ExitAction();
        }


        /// <summary>
        /// The Conditional attribute removes every call to this method at compile time unless
        /// TRACE_CAN_EXECUTE is defined, so callers pay nothing in other builds.
        /// </summary>
        [Conditional("TRACE_CAN_EXECUTE")]
        public static void TraceCanExecute(string format, params object[] args)
        {
        }
    }
}
