using System;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter: identity, sensor and settings. It exists while no port is open; its settings are
    /// then kept here and sent when a meter is open.
    /// </summary>
    public partial class Meter
    {
        /// <summary>
        /// The capacity shown while no meter is open.
        /// </summary>
        public const uint DefaultCapacity = 100000;

        public Meter()
        {
        }

        /// <summary>
        /// The operating modes the attached sensor offers; with no sensor, power only.
        /// </summary>
        internal OperatingMode[] AllowedOperatingModes
        {
            get { throw new NotImplementedException(); }
        }

        public bool OperatingMode_IsEnergy
        {
            get { throw new NotImplementedException(); }
        }

        public bool WaitForTriggerEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public Device Device
        {
            get { throw new NotImplementedException(); }
        }

        public bool SelectedDataFields_HasPeriod
        {
            get { throw new NotImplementedException(); }
        }

        public SystemStatusFlags SystemStatus
        {
            get { throw new NotImplementedException(); }
        }

        public bool LPEM_Mode_IsSelected
        {
            get { throw new NotImplementedException(); }
        }

        public bool HasSensor
        {
            get { throw new NotImplementedException(); }
        }

        public double SelectedRange
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public WavelengthsTable WavelengthsTable
        {
            get { throw new NotImplementedException(); }
        }

        public bool SnapshotMode_IsSelected
        {
            get { throw new NotImplementedException(); }
        }

        public bool HighSpeedChannel_IsSelected
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool UploadSequenceIDs
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool Sensor_IsPyro
        {
            get { throw new NotImplementedException(); }
        }

        public bool Sensor_IsPmPro
        {
            get { throw new NotImplementedException(); }
        }

        public bool Sensor_IsQuad
        {
            get { throw new NotImplementedException(); }
        }

        public bool Sensor_IsOptical
        {
            get { throw new NotImplementedException(); }
        }

        public bool OperatingMode_IsTrueEnergy
        {
            get { throw new NotImplementedException(); }
        }

        public bool OperatingMode_IsPower
        {
            get { throw new NotImplementedException(); }
        }

        public bool SnapshotModeEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool AnalogOutputAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool SpeedupAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool SmoothingAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool TriggerSource_IsExternal
        {
            get { throw new NotImplementedException(); }
        }

        public OperatingMode OperatingMode
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool AreaCorrection_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool AreaCorrectionIsDiameter
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double AreaCorrectionValue
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool Speedup_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool SmoothingEnabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool GainCompensation_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double GainCompensationFactor
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public uint DecimationRate
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool Decimation_Enabled
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public TriggerSource TriggerSource
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public TriggerSlope TriggerSlope
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public uint TriggerDelay
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public TriggerLevel_LPEM TriggerLevel_LPEM
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool HasFastEnergy
        {
            get { throw new NotImplementedException(); }
        }

        public uint MeasurementWindow
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public uint Capacity
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public uint PreTrigger
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool ContinuousMode
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public AnalogOutputLevel AnalogOutputLevel
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public MeasurementChannelFlags SelectedChannel
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsDualSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public bool OnlyHighSpeedAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool SensorHasTemperature
        {
            get { throw new NotImplementedException(); }
        }

        public SystemFaultBits SystemFaults
        {
            get { throw new NotImplementedException(); }
        }

        public string SystemType
        {
            get { throw new NotImplementedException(); }
        }

        public string SerialNumber
        {
            get { throw new NotImplementedException(); }
        }

        public bool HighSpeedAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public RangeTable RangeTable
        {
            get { throw new NotImplementedException(); }
        }

        public PhysicalUnits RangeTablePhysicalUnits
        {
            get { throw new NotImplementedException(); }
        }

        public bool AutoRangeSelected
        {
            get { throw new NotImplementedException(); }
        }

        public double SelectedRange_HighSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public double SelectedRange_LowSpeed
        {
            get { throw new NotImplementedException(); }
        }

        public uint MaximumCapacity
        {
            get { throw new NotImplementedException(); }
        }

        public bool SnapshotSettingsValid
        {
            get { throw new NotImplementedException(); }
        }

        public uint SnapshotMaxCapacity
        {
            get { throw new NotImplementedException(); }
        }

        public uint WavelengthCorrection
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public SensorState SensorState
        {
            get { throw new NotImplementedException(); }
        }

        public double MinAreaCorrectionDiameter
        {
            get { throw new NotImplementedException(); }
        }

        public double MaxAreaCorrectionDiameter
        {
            get { throw new NotImplementedException(); }
        }

        public double TriggerLevel
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double TriggerLevelPercent
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double TriggerLevelMaximum
        {
            get { throw new NotImplementedException(); }
        }

        public double TriggerLevelMinimum
        {
            get { throw new NotImplementedException(); }
        }

        public double TriggerLevelPercentMaximum
        {
            get { throw new NotImplementedException(); }
        }

        public double TriggerLevelPercentMinimum
        {
            get { throw new NotImplementedException(); }
        }

        public void ForceTrigger()
        {
            throw new NotImplementedException();
        }

        public PropertyChangedType GetAndClearPendingChanges()
        {
            throw new NotImplementedException();
        }

        public bool ObsoleteHardwareOrFirmware()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }

        public void ReloadSelectedChannelAndRange()
        {
            throw new NotImplementedException();
        }

        public void SystemRestore()
        {
            throw new NotImplementedException();
        }

        public double QueryZeroBaseline()
        {
            throw new NotImplementedException();
        }

        public string AreaCorrectionValue_Validate(string text)
        {
            throw new NotImplementedException();
        }

        public static string GainCompensationFactor_Validate(string text)
        {
            throw new NotImplementedException();
        }

        public void ReloadTriggerLevels()
        {
            throw new NotImplementedException();
        }

        public string TriggerLevel_Validate(string text)
        {
            throw new NotImplementedException();
        }

        public string TriggerLevelPercent_Validate(string text)
        {
            throw new NotImplementedException();
        }

        public void SendCommand(string command)
        {
            throw new NotImplementedException();
        }
    }
}
