using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The kind of sensor attached to the meter.
    /// </summary>
    public enum SensorType
    {
        NoSensor,
        Thermopile,
        PmPro,
        Pyroelectric,
        Optical,
        Quad,
    }

    /// <summary>
    /// What the meter is doing with its sensor: searching for one (Sleep), identifying one
    /// (Mute), or measuring (Ready).
    /// </summary>
    public enum SensorState
    {
        Unknown,
        Sleep,
        Mute,
        Ready,
    }

    /// <summary>
    /// Changes that PhoenixMeter.MeterStatusChanged reports.
    /// </summary>
    public enum MeterStatus
    {
        Disconnected,
        SystemFault,
        SensorsAttached,
        SensorsRemoved,
        FaultDetected,
    }

    /// <summary>
    /// The meter's system status register.
    /// </summary>
    [Flags]
    public enum SystemStatusFlags : uint
    {
        None = 0,
        HasSensor = 0x00000004,
        SensorIdentified = 0x00000008,
        AcquisitionRunning = 0x00040000,
        TriggerArmed = 0x00080000,
        BufferFull = 0x00100000,
        Fault = 0x80000000,
    }

    /// <summary>
    /// The meter's fault register. Over-temperature and fan faults (mask 0x103) are shown as an
    /// icon only; any other fault is announced.
    /// </summary>
    [Flags]
    public enum SystemFaultBits : uint
    {
        None = 0,
        OpticsOvertemp = 0x001,
        ElectronicsOvertemp = 0x002,
        SensorMemory = 0x004,
        SensorCommunication = 0x008,
        PowerSupply = 0x010,
        AnalogCircuit = 0x020,
        Calibration = 0x040,
        FirmwareChecksum = 0x080,
        FanStalled = 0x100,
        Register2 = 0x200,
        All = 0x3FF,
    }

    /// <summary>
    /// The meter's measurement channels: the slow, filtered one and the fast one.
    /// </summary>
    [Flags]
    public enum MeasurementChannelFlags
    {
        None = 0,
        LowSpeed = 1,
        HighSpeed = 2,
    }

    /// <summary>
    /// Settings that changed on the meter without the program asking, reported by
    /// Meter.GetAndClearPendingChanges.
    /// </summary>
    [Flags]
    public enum PropertyChangedType
    {
        None = 0,
        Range = 1,
        Wavelengths = 2,
        TriggerLevels = 4,
        OperationSettingsChanged = 8,
    }

    /// <summary>
    /// What the meter measures: power, pulse energy, long-pulse energy (LPEM, a thermal sensor
    /// integrating power) or the raw detector voltage on the high-speed channel.
    /// </summary>
    public enum OperatingMode
    {
        Power,
        Energy,
        LPEM,
        Voltage,
    }

    public enum TriggerSource
    {
        Internal,
        External,
    }

    public enum TriggerSlope
    {
        Positive,
        Negative,
    }

    public enum TriggerLevel_LPEM
    {
        Low,
        High,
    }

    public enum AnalogOutputLevel
    {
        Low,
        High,
    }

    public enum AreaCorrectionDimension
    {
        Area,
        Diameter,
    }
}
