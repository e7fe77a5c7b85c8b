/*
 * Holds the enabled and checked flags that the ribbon and panels bind to, raising PropertyChanged
 * only when a stored value actually changes. A few states are computed from the PhoenixMeter
 * rather than stored. Those have no setters, so Update must be called after the meter or capture
 * buffer changes to refresh the sensor type flags and announce them. The six checked display
 * choices travel to and from user settings as one string through Settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// The enabled and checked states of the ribbon and panels, for binding.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The meter is not null-checked here, but HasSensor and IsRunning dereference it on every
        /// read.
        /// </summary>
        public MainViewModel(PhoenixMeter phoenixMeter)
        {
            PhoenixMeter = phoenixMeter;
        }

        /// <summary>
        /// Raised once per name, in the order given to OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public PhoenixMeter PhoenixMeter { get; private set; }

        /// <summary>
        /// Returns true only when the value differed and was stored. Setters use that to raise
        /// dependent names, such as SensorOrBufferIsQuad, only on a real change.
        /// </summary>
        private bool SetField<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged(params string[] names)
        {
            foreach (string name in names)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// IsOpen is tested first so Meter is not touched while the meter is closed. Being
        /// computed, it is announced only by Update.
        /// </summary>
        public bool HasSensor
        {
            get { return PhoenixMeter.IsOpen && PhoenixMeter.Meter.HasSensor; }
        }

        public bool IsRunning
        {
            get { return PhoenixMeter.IsOpen && PhoenixMeter.Meter.IsRunning; }
        }

        /// <summary>
        /// The negation is exposed so bindings need no converter.
        /// </summary>
        public bool IsNotRunning
        {
            get { return !IsRunning; }
        }

        /// <summary>
        /// False while closed, since HasSensor is then false.
        /// </summary>
        public bool HasSensorNotRunning
        {
            get { return HasSensor && !IsRunning; }
        }

        /// <summary>
        /// Recomputes the states that follow from the meter and the buffer.
        /// </summary>
        public void Update(CaptureBuffer captureBuffer)
        {
            // Without a sensor, SensorIsPyro and SensorIsQuad keep their last values rather than
            // resetting.
            if (HasSensor)
            {
                SensorIsPyro = PhoenixMeter.Meter.Sensor_IsPyro;
                SensorIsQuad = PhoenixMeter.Meter.Sensor_IsQuad;
            }
            // Only the last record is checked, so a null or empty buffer gives false. The field is
            // set directly, with no notification of its own.
            bufferIsQuad = captureBuffer != null && captureBuffer.Count > 0 && captureBuffer.Last is DataRecordQuad;
            // These names have no setters to raise them, so Update announces them itself,
            // including SensorOrBufferIsQuad for the silently changed bufferIsQuad.
            OnPropertyChanged(nameof(HasSensor), nameof(IsRunning), nameof(IsNotRunning), nameof(HasSensorNotRunning),
                              nameof(SensorOrBufferIsQuad));
        }

        private bool bufferIsQuad;

        /// <summary>
        /// Beam position can be shown: the sensor is a quad, the buffer holds quad records, or the
        /// command line forces it.
        /// </summary>
        public bool SensorOrBufferIsQuad
        {
            // Any one of the three is enough.
            get { return ForceSensorOrBufferIsQuad || SensorIsQuad || bufferIsQuad; }
        }

        /// <summary>
        /// Zero until the first size change arrives.
        /// </summary>
        private double _tuningPanelWidth;
        private double _tuningPanelHeight;

        /// <summary>
        /// The tuning panel's size, for what is laid out to fit it. Plain numbers rather than a
        /// Size, so that the view model loads without WPF.
        /// </summary>
        public double TuningPanelWidth
        {
            get { return _tuningPanelWidth; }
            private set { SetField(ref _tuningPanelWidth, value, nameof(TuningPanelWidth)); }
        }

        public double TuningPanelHeight
        {
            get { return _tuningPanelHeight; }
            private set { SetField(ref _tuningPanelHeight, value, nameof(TuningPanelHeight)); }
        }

        /// <summary>
        /// Meant for a SizeChanged event. The private setters go through SetField, so an unchanged
        /// width or height raises nothing.
        /// </summary>
        public void TuningPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TuningPanelWidth = e.NewSize.Width;
            TuningPanelHeight = e.NewSize.Height;
        }

        /// <summary>
        /// The choices the user checks, as one string for the user settings.
        /// </summary>
        public string Settings
        {
            // Only these six choices are stored; the enabled flags and DataLogging_IsChecked are
            // not. Keys come from nameof, so renaming a property changes its stored key.
            get
            {
                return KeyValueSettings.Join((nameof(ShowCursors_IsChecked), ShowCursors_IsChecked),
                    (nameof(SnapToTriggers_IsChecked), SnapToTriggers_IsChecked),
                    (nameof(ShowTriggerMarkers_IsChecked), ShowTriggerMarkers_IsChecked),
                    (nameof(ShowTrackerCursors_IsChecked), ShowTrackerCursors_IsChecked),
                    (nameof(TriggerLevelFormatScientific_IsChecked), TriggerLevelFormatScientific_IsChecked),
                    (nameof(TriggerPercentFormatScientific_IsChecked), TriggerPercentFormatScientific_IsChecked));
            }
            set
            {
                // Each Get falls back to the current value, so a key missing from the string
                // leaves that choice as it was.
                KeyValueSettings.Apply(value, v =>
                {
                    var showCursors = v.Get(nameof(ShowCursors_IsChecked), ShowCursors_IsChecked);
                    var snapToTriggers = v.Get(nameof(SnapToTriggers_IsChecked), SnapToTriggers_IsChecked);
                    var showTriggerMarkers = v.Get(nameof(ShowTriggerMarkers_IsChecked), ShowTriggerMarkers_IsChecked);
                    var showTrackerCursors = v.Get(nameof(ShowTrackerCursors_IsChecked), ShowTrackerCursors_IsChecked);
                    var triggerLevelFormatScientific = v.Get(nameof(TriggerLevelFormatScientific_IsChecked), TriggerLevelFormatScientific_IsChecked);
                    TriggerPercentFormatScientific_IsChecked = v.Get(nameof(TriggerPercentFormatScientific_IsChecked), TriggerPercentFormatScientific_IsChecked);
                    // Assigning through the setters means only the choices that change raise
                    // PropertyChanged.
                    ShowCursors_IsChecked = showCursors;
                    SnapToTriggers_IsChecked = snapToTriggers;
                    ShowTriggerMarkers_IsChecked = showTriggerMarkers;
                    ShowTrackerCursors_IsChecked = showTrackerCursors;
                    TriggerLevelFormatScientific_IsChecked = triggerLevelFormatScientific;
                });
            }
        }

        private bool _forceSensorOrBufferIsQuad;

        /// <summary>
        /// Lets beam position be shown whatever the sensor or buffer is; a change also re-announces
        /// SensorOrBufferIsQuad.
        /// </summary>
        public bool ForceSensorOrBufferIsQuad
        {
            get { return _forceSensorOrBufferIsQuad; }
            set
            {
                if (SetField(ref _forceSensorOrBufferIsQuad, value, nameof(ForceSensorOrBufferIsQuad)))
                {
                    OnPropertyChanged(nameof(SensorOrBufferIsQuad));
                }
            }
        }

        /// <summary>
        /// This and the flags after it are plain stored states set from outside; each notifies only
        /// on change.
        /// </summary>
        private bool _lPEM_Group_IsEnabled;

        public bool LPEM_Group_IsEnabled
        {
            get { return _lPEM_Group_IsEnabled; }
            set { SetField(ref _lPEM_Group_IsEnabled, value, nameof(LPEM_Group_IsEnabled)); }
        }

        private bool _pulseGroup_IsEnabled;

        public bool PulseGroup_IsEnabled
        {
            get { return _pulseGroup_IsEnabled; }
            set { SetField(ref _pulseGroup_IsEnabled, value, nameof(PulseGroup_IsEnabled)); }
        }

        private bool _bufferCapacityIsEnabled;

        public bool BufferCapacityIsEnabled
        {
            get { return _bufferCapacityIsEnabled; }
            set { SetField(ref _bufferCapacityIsEnabled, value, nameof(BufferCapacityIsEnabled)); }
        }

        private bool _snapshotGroup_IsEnabled;

        public bool SnapshotGroup_IsEnabled
        {
            get { return _snapshotGroup_IsEnabled; }
            set { SetField(ref _snapshotGroup_IsEnabled, value, nameof(SnapshotGroup_IsEnabled)); }
        }

        private bool _triggerSettings_IsEnabled;

        public bool TriggerSettings_IsEnabled
        {
            get { return _triggerSettings_IsEnabled; }
            set { SetField(ref _triggerSettings_IsEnabled, value, nameof(TriggerSettings_IsEnabled)); }
        }

        private bool _externalTriggerSettings_IsEnabled;

        public bool ExternalTriggerSettings_IsEnabled
        {
            get { return _externalTriggerSettings_IsEnabled; }
            set { SetField(ref _externalTriggerSettings_IsEnabled, value, nameof(ExternalTriggerSettings_IsEnabled)); }
        }

        private bool _sensorIsPyro;

        /// <summary>
        /// Refreshed by Update while a sensor is attached.
        /// </summary>
        public bool SensorIsPyro
        {
            get { return _sensorIsPyro; }
            set { SetField(ref _sensorIsPyro, value, nameof(SensorIsPyro)); }
        }

        private bool _sensorIsQuad;

        /// <summary>
        /// Set by Update; a change also re-announces SensorOrBufferIsQuad, which depends on it.
        /// </summary>
        public bool SensorIsQuad
        {
            get { return _sensorIsQuad; }
            set
            {
                if (SetField(ref _sensorIsQuad, value, nameof(SensorIsQuad)))
                {
                    OnPropertyChanged(nameof(SensorOrBufferIsQuad));
                }
            }
        }

        private bool _highSpeedMode_Checkbox_IsChecked;

        public bool HighSpeedMode_Checkbox_IsChecked
        {
            get { return _highSpeedMode_Checkbox_IsChecked; }
            set { SetField(ref _highSpeedMode_Checkbox_IsChecked, value, nameof(HighSpeedMode_Checkbox_IsChecked)); }
        }

        private bool _highSpeedMode_Checkbox_IsEnabled;

        public bool HighSpeedMode_Checkbox_IsEnabled
        {
            get { return _highSpeedMode_Checkbox_IsEnabled; }
            set { SetField(ref _highSpeedMode_Checkbox_IsEnabled, value, nameof(HighSpeedMode_Checkbox_IsEnabled)); }
        }

        private bool _snapshotMode_IsEnabled;

        public bool SnapshotMode_IsEnabled
        {
            get { return _snapshotMode_IsEnabled; }
            set { SetField(ref _snapshotMode_IsEnabled, value, nameof(SnapshotMode_IsEnabled)); }
        }

        private bool _removeCurrentWavelength_MenuItem_IsEnabled;

        public bool RemoveCurrentWavelength_MenuItem_IsEnabled
        {
            get { return _removeCurrentWavelength_MenuItem_IsEnabled; }
            set { SetField(ref _removeCurrentWavelength_MenuItem_IsEnabled, value, nameof(RemoveCurrentWavelength_MenuItem_IsEnabled)); }
        }

        private bool _dataLogging_IsChecked;

        public bool DataLogging_IsChecked
        {
            get { return _dataLogging_IsChecked; }
            set { SetField(ref _dataLogging_IsChecked, value, nameof(DataLogging_IsChecked)); }
        }

        private bool _triggerLevelFormatScientific_IsChecked;

        public bool TriggerLevelFormatScientific_IsChecked
        {
            get { return _triggerLevelFormatScientific_IsChecked; }
            set { SetField(ref _triggerLevelFormatScientific_IsChecked, value, nameof(TriggerLevelFormatScientific_IsChecked)); }
        }

        // Fixed format is offered until a level too small for it turns it off.
        private bool _triggerLevelFormatFixed_IsEnabled = true;

        /// <summary>
        /// Starts true, unlike the other flags, which start false.
        /// </summary>
        public bool TriggerLevelFormatFixed_IsEnabled
        {
            get { return _triggerLevelFormatFixed_IsEnabled; }
            set { SetField(ref _triggerLevelFormatFixed_IsEnabled, value, nameof(TriggerLevelFormatFixed_IsEnabled)); }
        }

        private bool _triggerPercentFormatScientific_IsChecked;

        public bool TriggerPercentFormatScientific_IsChecked
        {
            get { return _triggerPercentFormatScientific_IsChecked; }
            set { SetField(ref _triggerPercentFormatScientific_IsChecked, value, nameof(TriggerPercentFormatScientific_IsChecked)); }
        }

        /// <summary>
        /// Starts true as well, like the level's fixed format flag.
        /// </summary>
        private bool _triggerPercentFormatFixed_IsEnabled = true;

        public bool TriggerPercentFormatFixed_IsEnabled
        {
            get { return _triggerPercentFormatFixed_IsEnabled; }
            set { SetField(ref _triggerPercentFormatFixed_IsEnabled, value, nameof(TriggerPercentFormatFixed_IsEnabled)); }
        }

        private bool _showTriggerMarkers_IsChecked;

        public bool ShowTriggerMarkers_IsChecked
        {
            get { return _showTriggerMarkers_IsChecked; }
            set { SetField(ref _showTriggerMarkers_IsChecked, value, nameof(ShowTriggerMarkers_IsChecked)); }
        }

        private bool _snapToTriggers_IsChecked;

        public bool SnapToTriggers_IsChecked
        {
            get { return _snapToTriggers_IsChecked; }
            set { SetField(ref _snapToTriggers_IsChecked, value, nameof(SnapToTriggers_IsChecked)); }
        }

        private bool _selectionCursors_AreActive;

        public bool SelectionCursors_AreActive
        {
            get { return _selectionCursors_AreActive; }
            set { SetField(ref _selectionCursors_AreActive, value, nameof(SelectionCursors_AreActive)); }
        }

        // Offered until a pyro buffer turns it off.
        private bool _showTriggerMarkers_IsEnabled = true;

        /// <summary>
        /// A field initialiser makes this true before anything is set.
        /// </summary>
        public bool ShowTriggerMarkers_IsEnabled
        {
            get { return _showTriggerMarkers_IsEnabled; }
            set { SetField(ref _showTriggerMarkers_IsEnabled, value, nameof(ShowTriggerMarkers_IsEnabled)); }
        }

        private bool _showCursors_IsChecked;

        public bool ShowCursors_IsChecked
        {
            get { return _showCursors_IsChecked; }
            set { SetField(ref _showCursors_IsChecked, value, nameof(ShowCursors_IsChecked)); }
        }

        private bool _showTrackerCursors_IsChecked;

        public bool ShowTrackerCursors_IsChecked
        {
            get { return _showTrackerCursors_IsChecked; }
            set { SetField(ref _showTrackerCursors_IsChecked, value, nameof(ShowTrackerCursors_IsChecked)); }
        }

        /// <summary>
        /// SetField compares with the type's default equality, which is reference identity unless
        /// WavelengthOptions overrides Equals.
        /// </summary>
        private WavelengthOptions _wavelengthOptions;

        public WavelengthOptions WavelengthOptions
        {
            get { return _wavelengthOptions; }
            set { SetField(ref _wavelengthOptions, value, nameof(WavelengthOptions)); }
        }
    }
}
