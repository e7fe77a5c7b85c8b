using System;
using System.Linq;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// The windows and messages the test launcher can show.
    /// </summary>
    public enum DialogSelection
    {
        None,
        About,
        DataLogging,
        PulseAnalysisSettings,
        EditWavelengths,
        OpenMeter,
        Details,
        Transcript,
        ErrorLog,
        UnexpectedNonfatal,
        UnexpectedFatal,
        ZeroMeter,
        ZeroMeterError,
        OverTempOn,
        OverTempOff,
        AnnounceFaultsAll,
        AnnounceFaults2,
        FirmwareUpgrade,
        MissingData,
        SnapshotValidate,
        AnnounceLowSpeedSnapshotModeConflict,
        AnnounceNoSuitablePortFound,
        ShowUpdateLaunchFailure,
        ShowMeterDisconnected,
        ShowOpenMeterException,
        DAQ_Start,
        DAQ_Waiting,
        DAQ_EnableForceTriggerButton,
        DAQ_Loading,
        DAQ_Stop,
    }

    public class LaunchDialogOption : NamedOption<DialogSelection>
    {
        public LaunchDialogOption(DialogSelection value, string name)
            : base(value, name)
        {
        }

        /// <summary>
        /// One option for each DialogSelection, in its order.
        /// </summary>
        public static LaunchDialogOption[] Options { get; } =
            Enum.GetValues(typeof(DialogSelection)).Cast<DialogSelection>()
                .Select(selection => new LaunchDialogOption(selection, selection.ToString())).ToArray();
    }
}
