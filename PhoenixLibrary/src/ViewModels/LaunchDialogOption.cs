/*
 * Lists the windows and messages a test launcher can open, and pairs each with a display name
 * through NamedOption so a picker can list them. Options holds one entry per DialogSelection
 * value, in declaration order. The enum has no explicit values and starts at zero, so an entry's
 * index in Options equals its value as an int.
 */
using System;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// The windows and messages the test launcher can show.
    /// </summary>
    public enum DialogSelection
    {
        /// <summary>
        /// Zero, so it is the value of an unset DialogSelection; its option comes first in Options.
        /// </summary>
        None,
        About,
        DataLogging,
        PulseAnalysisSettings,
        EditWavelengths,
        OpenMeter,
        Details,
        Transcript,
        ErrorLog,
        /// <summary>
        /// The nonfatal and fatal variants are separate selections, named "Unexpected Error" and
        /// "Unexpected Fatal Error".
        /// </summary>
        UnexpectedNonfatal,
        UnexpectedFatal,
        ZeroMeter,
        ZeroMeterError,
        OverTempOn,
        OverTempOff,
        /// <summary>
        /// Named "All Faults"; the next value is named "Faults of Register 2".
        /// </summary>
        AnnounceFaultsAll,
        AnnounceFaults2,
        FirmwareUpgrade,
        /// <summary>
        /// A separate enum from FatalErrorCategory.MissingData; no shown code converts one into the
        /// other.
        /// </summary>
        MissingData,
        SnapshotValidate,
        AnnounceLowSpeedSnapshotModeConflict,
        AnnounceNoSuitablePortFound,
        ShowUpdateLaunchFailure,
        ShowMeterDisconnected,
        ShowOpenMeterException,
        /// <summary>
        /// The DAQ_ values, named "Acquisition Starting" through "Acquisition Stopped", run in
        /// Options from start to stop.
        /// </summary>
        DAQ_Start,
        DAQ_Waiting,
        DAQ_EnableForceTriggerButton,
        /// <summary>
        /// Its option's name carries a fixed "(50%)".
        /// </summary>
        DAQ_Loading,
        DAQ_Stop,
    }

    /// <summary>
    /// Options[(int)selection] finds a selection's option only while Options follows the enum's
    /// order. A new member needs its option inserted at the same position.
    /// </summary>
    public class LaunchDialogOption : NamedOption<DialogSelection>
    {
        /// <summary>
        /// Passes the value and display name straight to NamedOption.
        /// </summary>
        public LaunchDialogOption(DialogSelection value, string name)
            : base(value, name)
        {
        }

        /// <summary>
        /// One option for each DialogSelection, in its order, named for what the launcher shows.
        /// </summary>
        public static LaunchDialogOption[] Options { get; } =
        {
            new LaunchDialogOption(DialogSelection.None, "None"),
            new LaunchDialogOption(DialogSelection.About, "About"),
            new LaunchDialogOption(DialogSelection.DataLogging, "Data Logging Settings"),
            new LaunchDialogOption(DialogSelection.PulseAnalysisSettings, "Pulse Analysis Settings"),
            new LaunchDialogOption(DialogSelection.EditWavelengths, "Edit Wavelengths"),
            new LaunchDialogOption(DialogSelection.OpenMeter, "Open Meter"),
            new LaunchDialogOption(DialogSelection.Details, "System Details"),
            new LaunchDialogOption(DialogSelection.Transcript, "I/O Transcript"),
            new LaunchDialogOption(DialogSelection.ErrorLog, "Error Log"),
            new LaunchDialogOption(DialogSelection.UnexpectedNonfatal, "Unexpected Error"),
            new LaunchDialogOption(DialogSelection.UnexpectedFatal, "Unexpected Fatal Error"),
            new LaunchDialogOption(DialogSelection.ZeroMeter, "Zero Meter"),
            new LaunchDialogOption(DialogSelection.ZeroMeterError, "Zero Meter Error"),
            new LaunchDialogOption(DialogSelection.OverTempOn, "Over Temperature On"),
            new LaunchDialogOption(DialogSelection.OverTempOff, "Over Temperature Off"),
            new LaunchDialogOption(DialogSelection.AnnounceFaultsAll, "All Faults"),
            new LaunchDialogOption(DialogSelection.AnnounceFaults2, "Faults of Register 2"),
            new LaunchDialogOption(DialogSelection.FirmwareUpgrade, "Firmware Upgrade"),
            new LaunchDialogOption(DialogSelection.MissingData, "Missing Data"),
            new LaunchDialogOption(DialogSelection.SnapshotValidate, "Snapshot Settings Errors"),
            new LaunchDialogOption(DialogSelection.AnnounceLowSpeedSnapshotModeConflict, "Low-Speed Snapshot Conflict"),
            new LaunchDialogOption(DialogSelection.AnnounceNoSuitablePortFound, "No Suitable Port Found"),
            new LaunchDialogOption(DialogSelection.ShowUpdateLaunchFailure, "Update Launch Failure"),
            new LaunchDialogOption(DialogSelection.ShowMeterDisconnected, "Meter Disconnected"),
            new LaunchDialogOption(DialogSelection.ShowOpenMeterException, "Error Opening Meter"),
            new LaunchDialogOption(DialogSelection.DAQ_Start, "Acquisition Starting"),
            new LaunchDialogOption(DialogSelection.DAQ_Waiting, "Acquisition Waiting for Trigger"),
            new LaunchDialogOption(DialogSelection.DAQ_EnableForceTriggerButton, "Acquisition Running (Force Trigger)"),
            new LaunchDialogOption(DialogSelection.DAQ_Loading, "Acquisition Loading (50%)"),
            new LaunchDialogOption(DialogSelection.DAQ_Stop, "Acquisition Stopped"),
        };
    }
}
