using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter: identity, sensor and settings, spoken to in the command set of SCPI.cs. It exists
    /// while no port is open: its settings are then kept here, and sent when a meter is opened.
    /// Getters return the values last read from the meter; a setter sends the value and reads back
    /// what the meter took.
    /// </summary>
    public partial class Meter
    {
        /// <summary>
        /// The capacity shown while no meter is open.
        /// </summary>
        public const uint DefaultCapacity = 100000;

        private const double MinimumGainFactor = 0.001;
        private const double MaximumGainFactor = 1000;
        private const int AnswerTimeout = 2000;

        // Answers by header (without "?"), and the headers written while no meter was open.
        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, bool> unsent = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly object changesLock = new object();
        private PropertyChangedType pendingChanges;
        // The faults at the last poll; a fault not among them is reported.
        private uint faultsReported;
        // The range last used on each channel, so that switching speed can restore it.
        private double rangeLowSpeed = double.NaN;
        private double rangeHighSpeed = double.NaN;

        // The meter's settings, read at each open in this order; the first value is the one kept
        // while no meter has been opened.
        private static readonly string[,] Settings =
        {
            { SCPI.Mode, "POW" }, { SCPI.Channel, SCPI.LowChannel }, { SCPI.RangeList, SCPI.NotAvailable },
            { SCPI.Range, "0" }, { SCPI.Wavelength, "0" }, { SCPI.WavelengthList, SCPI.NotAvailable },
            { SCPI.WavelengthUser, "" }, { SCPI.WavelengthLimits, SCPI.NotAvailable },
            { SCPI.Area, "0" }, { SCPI.AreaIsDiameter, "0" }, { SCPI.AreaValue, "1" },
            { SCPI.DiameterLimits, SCPI.NotAvailable }, { SCPI.Gain, "0" }, { SCPI.GainFactor, "1" },
            { SCPI.Speedup, "0" }, { SCPI.Smoothing, "0" }, { SCPI.AnalogOutput, "LOW" },
            { SCPI.Decimation, "0" }, { SCPI.DecimationRate, "1" }, { SCPI.Continuous, "1" },
            { SCPI.Capacity, "100000" }, { SCPI.CapacityMaximum, SCPI.NotAvailable },
            { SCPI.PreTrigger, "0" }, { SCPI.Snapshot, "0" }, { SCPI.SnapshotMaximum, SCPI.NotAvailable },
            { SCPI.Window, "100" }, { SCPI.SequenceIds, "0" }, { SCPI.TriggerSource, "INT" },
            { SCPI.TriggerSlope, "POS" }, { SCPI.TriggerDelay, "0" }, { SCPI.TriggerLevel, "0" },
            { SCPI.TriggerPercent, "0" }, { SCPI.TriggerLevelLimits, SCPI.NotAvailable },
            { SCPI.TriggerPercentLimits, SCPI.NotAvailable }, { SCPI.TriggerLevelLpem, "LOW" },
            { SCPI.WaitForTrigger, "0" },
            { SCPI.Status, "0" }, { SCPI.Faults, "0" }, { SCPI.SensorStateQuery, "" },
        };

        private static readonly string[] RangeSettings = { SCPI.Channel, SCPI.RangeList, SCPI.Range };
        private static readonly string[] TriggerLevelSettings = { SCPI.TriggerLevel, SCPI.TriggerPercent, SCPI.TriggerLevelLimits, SCPI.TriggerPercentLimits };
        private static readonly string[] WavelengthSettings = { SCPI.Wavelength, SCPI.WavelengthList, SCPI.WavelengthUser };

        public Meter()
        {
            for (int i = 0; i < Settings.GetLength(0); i++)
            {
                values[Settings[i, 0]] = Settings[i, 1];
            }
            Device = new Device(null);
            Sensor = Sensor.NoSensor;
            MakeTables();
        }

        #region I/O

        /// <summary>
        /// Held for every exchange with the meter; hold it for an exchange of several lines.
        /// </summary>
        internal readonly object IoLock = new object();

        /// <summary>
        /// The open channel, or null.
        /// </summary>
        internal Channel_SerialPort Channel { get; private set; }

        internal bool IsOpen
        {
            get
            {
                var channel = Channel;
                return channel != null && channel.IsOpen;
            }
        }

        /// <summary>
        /// Raised by Close before the channel closes, so the threads that use it can stop first.
        /// </summary>
        internal event Action Closing;

        /// <summary>
        /// Sends one line and returns the answer. Throws MeterException when the meter refuses it,
        /// TimeoutException or IOException when the meter is gone (UnauthorizedAccessException on
        /// Windows, when its USB port is pulled). Polling lines may be hidden from the transcript.
        /// </summary>
        internal string Query(string command, bool polling = false)
        {
            lock (IoLock)
            {
                var channel = Channel;
                if (channel == null)
                {
                    throw new InvalidOperationException("No meter is open.");
                }
                channel.DiscardInput();
                TraceLogger.Command(command, polling);
                channel.WriteLine(command);
                string answer = channel.ReadLine(AnswerTimeout);
                TraceLogger.Answer(answer, polling);
                if (answer.StartsWith(SCPI.ErrorPrefix, StringComparison.Ordinal))
                {
                    throw new MeterException(answer);
                }
                return answer;
            }
        }

        /// <summary>
        /// A command that answers OK.
        /// </summary>
        internal void Command(string command)
        {
            Query(command);
        }

        /// <summary>
        /// Opens the channel, sends the settings written while no meter was open and reads the
        /// meter's identity, sensor and settings. Throws, with the channel closed again, when no
        /// meter answers.
        /// </summary>
        internal void Open(Channel_SerialPort channel)
        {
            lock (IoLock)
            {
                channel.Open();
                Channel = channel;
                try
                {
                    string identity;
                    try
                    {
                        identity = Query(SCPI.Identity + "?");
                    }
                    catch (TimeoutException)
                    {
                        throw new IOException(string.Format("No meter answered on {0}.", channel.PortName));
                    }
                    Device = new Device(identity);
                    SendUnsentSettings();
                    ReadSensorAndSettings();
                    GetAndClearPendingChanges();
                }
                catch
                {
                    Channel = null;
                    channel.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// A setting the meter refuses keeps the meter's value.
        /// </summary>
        private void SendUnsentSettings()
        {
            for (int i = 0; i < Settings.GetLength(0); i++)
            {
                string header = Settings[i, 0];
                bool sent;
                if (unsent.TryRemove(header, out sent))
                {
                    try
                    {
                        Command(header + " " + values[header]);
                    }
                    catch (MeterException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the sensor and every setting, and notes the changes for GetAndClearPendingChanges.
        /// </summary>
        internal void ReadSensorAndSettings()
        {
            lock (IoLock)
            {
                var before = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
                Sensor = new Sensor(Query(SCPI.SensorInfo + "?"), Query(SCPI.SensorChannels + "?"),
                                    Query(SCPI.SensorModes + "?"), Query(SCPI.SensorFeatures + "?"));
                for (int i = 0; i < Settings.GetLength(0); i++)
                {
                    Read(Settings[i, 0]);
                }
                MakeTables();
                var changes = PropertyChangedType.None;
                foreach (string header in values.Keys.Where(header => before[header] != values[header]))
                {
                    changes |= ChangeOf(header);
                }
                AddPendingChanges(changes);
            }
        }

        private static PropertyChangedType ChangeOf(string header)
        {
            if (RangeSettings.Contains(header, StringComparer.OrdinalIgnoreCase) || header == SCPI.Mode)
            {
                return PropertyChangedType.Range;
            }
            if (TriggerLevelSettings.Contains(header, StringComparer.OrdinalIgnoreCase))
            {
                return PropertyChangedType.TriggerLevels;
            }
            if (WavelengthSettings.Contains(header, StringComparer.OrdinalIgnoreCase))
            {
                return PropertyChangedType.Wavelengths | PropertyChangedType.OperationSettingsChanged;
            }
            return PropertyChangedType.None;
        }

        /// <summary>
        /// Re-reads status, faults and sensor state; returns the changes to report, in order. A
        /// sensor that arrived or left is read first, so the report finds the meter up to date.
        /// Raise the reports after this returns, holding no lock.
        /// </summary>
        internal List<MeterStatus> ReadStatus()
        {
            var reports = new List<MeterStatus>();
            lock (IoLock)
            {
                string oldState = values[SCPI.SensorStateQuery];
                bool hadSensor = HasSensor;
                Read(SCPI.Status, true);
                Read(SCPI.Faults, true);
                Read(SCPI.SensorStateQuery, true);
                bool hasSensor = (Register(SCPI.Status) & (uint)SystemStatusFlags.HasSensor) != 0;
                if (hasSensor != hadSensor)
                {
                    ReadSensorAndSettings();
                    reports.Add(hasSensor ? MeterStatus.SensorsAttached : MeterStatus.SensorsRemoved);
                }
                if (values[SCPI.SensorStateQuery] != oldState)
                {
                    reports.Add(MeterStatus.SystemFault);
                }
                // The faults the program fakes count as the meter's, as SystemFaults shows them.
                uint faults = (uint)SystemFaults;
                if ((faults & ~faultsReported) != 0)
                {
                    reports.Add(MeterStatus.FaultDetected);
                }
                faultsReported = faults;
            }
            return reports;
        }

        private void Read(string header, bool polling = false)
        {
            values[header] = Query(header + "?", polling);
        }

        private void Read(string[] headers)
        {
            foreach (string header in headers)
            {
                Read(header);
            }
        }

        public void Close()
        {
            Closing?.Invoke();
            lock (IoLock)
            {
                var channel = Channel;
                Channel = null;
                if (channel != null)
                {
                    channel.Close();
                }
                Sensor = Sensor.NoSensor;
                MakeTables();
            }
        }

        /// <summary>
        /// A command typed by the user. The command and the answer, or the refusal, go to the
        /// transcript; after a command that was taken, the settings are read again, since it may have
        /// changed any of them.
        /// </summary>
        public void SendCommand(string command)
        {
            if (!IsOpen)
            {
                TraceLogger.Note("No meter is open.");
                return;
            }
            try
            {
                Query(command);
                if (!command.Trim().Split(' ')[0].EndsWith("?", StringComparison.Ordinal))
                {
                    ReadSensorAndSettings();
                }
            }
            catch (MeterException)
            {
                // The refusal is already in the transcript.
            }
            catch (TimeoutException)
            {
                TraceLogger.Note("The meter did not answer.");
            }
        }

        #endregion

        #region Values

        private string Get(string header)
        {
            string value;
            return values.TryGetValue(header, out value) ? value : SCPI.NotAvailable;
        }

        private bool GetBool(string header)
        {
            return Get(header).Trim() == "1";
        }

        private double GetReal(string header)
        {
            double value;
            return SCPI.TryReal(Get(header), out value) ? value : 0;
        }

        private uint GetUInt(string header)
        {
            double value = GetReal(header);
            return value > 0 ? (uint)value : 0;
        }

        private uint Register(string header)
        {
            try
            {
                return FromDevice.Hex(Get(header));
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The [min, max] pair of a limits query; null when not available.
        /// </summary>
        private double[] GetLimits(string header)
        {
            double[] limits = SCPI.Reals(Get(header));
            return limits.Length == 2 ? limits : null;
        }

        /// <summary>
        /// With a meter open: sends the value and reads back the setting and those that follow from
        /// it. Without: keeps the value, to be sent when a meter is opened.
        /// </summary>
        private void Set(string header, string value, params string[] following)
        {
            if (IsOpen)
            {
                lock (IoLock)
                {
                    Command(header + " " + value);
                    Read(header);
                    Read(following);
                    MakeTables();
                }
            }
            else
            {
                values[header] = value;
                unsent[header] = true;
            }
        }

        private void Set(string header, bool value, params string[] following)
        {
            Set(header, SCPI.Bool(value), following);
        }

        private void Set(string header, double value, params string[] following)
        {
            Set(header, SCPI.Real(value), following);
        }

        /// <summary>
        /// Builds the objects made from several answers, and notes the range of the selected channel.
        /// </summary>
        private void MakeTables()
        {
            RangeTable = new RangeTable(SCPI.Reals(Get(SCPI.RangeList)));
            double[] limits = GetLimits(SCPI.WavelengthLimits) ?? new double[] { 0, 0 };
            WavelengthsTable = new WavelengthsTable(this, Wavelengths(SCPI.WavelengthList), Wavelengths(SCPI.WavelengthUser),
                                                    (uint)limits[0], (uint)limits[1]);
            if (IsOpen && HasSensor)
            {
                if (HighSpeedChannel_IsSelected)
                {
                    rangeHighSpeed = SelectedRange;
                }
                else
                {
                    rangeLowSpeed = SelectedRange;
                }
            }
        }

        private uint[] Wavelengths(string header)
        {
            return SCPI.Reals(Get(header)).Select(wavelength => (uint)wavelength).ToArray();
        }

        /// <summary>
        /// Adds or removes a user wavelength and returns the user wavelengths the meter then holds.
        /// </summary>
        internal uint[] ChangeUserWavelengths(string command, uint wavelength)
        {
            lock (IoLock)
            {
                Command(command + " " + wavelength.ToString(CultureInfo.InvariantCulture));
                Read(SCPI.WavelengthUser);
                return Wavelengths(SCPI.WavelengthUser);
            }
        }

        internal void AddPendingChanges(PropertyChangedType changes)
        {
            lock (changesLock)
            {
                pendingChanges |= changes;
            }
        }

        /// <summary>
        /// The settings that changed on the meter since the last call.
        /// </summary>
        public PropertyChangedType GetAndClearPendingChanges()
        {
            lock (changesLock)
            {
                var changes = pendingChanges;
                pendingChanges = PropertyChangedType.None;
                return changes;
            }
        }

        #endregion

        #region Identity, status and sensor

        public Device Device { get; private set; }

        public string SystemType
        {
            get { return Device.SystemType; }
        }

        public string SerialNumber
        {
            get { return Device.SerialNumber; }
        }

        public bool ObsoleteHardwareOrFirmware()
        {
            return Device.IsObsolete;
        }

        /// <summary>
        /// What the meter reports, with the fake bits of Device added.
        /// </summary>
        public SystemStatusFlags SystemStatus
        {
            get { return (SystemStatusFlags)(Register(SCPI.Status) | Device.FakeSystemStatus_AsUInt); }
        }

        public SystemFaultBits SystemFaults
        {
            get { return (SystemFaultBits)(Register(SCPI.Faults) | Device.FakeSystemFaults_AsUInt); }
        }

        public SensorState SensorState
        {
            get { return IsOpen ? SCPI.FromWord<SensorState>(Get(SCPI.SensorStateQuery), SCPI.SensorStateWords) : SensorState.Unknown; }
        }

        public void SystemRestore()
        {
            Command(SCPI.Restore);
            ReadSensorAndSettings();
        }

        /// <summary>
        /// The ambient offset the last zeroing measured, in W.
        /// </summary>
        public double QueryZeroBaseline()
        {
            double baseline;
            return SCPI.TryReal(Query(SCPI.ZeroBaseline + "?"), out baseline) ? baseline : 0;
        }

        internal Sensor Sensor { get; private set; }

        public bool HasSensor
        {
            get { return IsOpen && Sensor.SensorType != SensorType.NoSensor; }
        }

        public bool Sensor_IsPyro
        {
            get { return Sensor.SensorType == SensorType.Pyroelectric; }
        }

        public bool Sensor_IsPmPro
        {
            get { return Sensor.SensorType == SensorType.PmPro; }
        }

        public bool Sensor_IsQuad
        {
            get { return Sensor.SensorType == SensorType.Quad; }
        }

        public bool Sensor_IsOptical
        {
            get { return Sensor.SensorType == SensorType.Optical; }
        }

        public bool SensorHasTemperature
        {
            get { return Sensor.Has("TEMP"); }
        }

        public bool HasFastEnergy
        {
            get { return Sensor.Has("FASTENERGY"); }
        }

        public bool AnalogOutputAllowed
        {
            get { return Sensor.Has("AOUT"); }
        }

        public bool SpeedupAllowed
        {
            get { return Sensor.Has("SPEEDUP"); }
        }

        public bool SmoothingAllowed
        {
            get { return Sensor.Has("SMOOTH"); }
        }

        /// <summary>
        /// The operating modes the attached sensor offers; with no sensor, power only.
        /// </summary>
        internal OperatingMode[] AllowedOperatingModes
        {
            get { return Sensor.Modes.Length > 0 ? Sensor.Modes : new[] { OperatingMode.Power }; }
        }

        #endregion

        #region Operating mode, channels and ranges

        public OperatingMode OperatingMode
        {
            get { return SCPI.FromWord<OperatingMode>(Get(SCPI.Mode), SCPI.ModeWords); }
            set { Set(SCPI.Mode, SCPI.Word(value, SCPI.ModeWords), RangeSettings.Concat(TriggerLevelSettings).Append(SCPI.Snapshot).ToArray()); }
        }

        public bool OperatingMode_IsPower
        {
            get { return OperatingMode == OperatingMode.Power; }
        }

        public bool OperatingMode_IsEnergy
        {
            get { return OperatingMode == OperatingMode.Energy || OperatingMode == OperatingMode.LPEM; }
        }

        /// <summary>
        /// Pulse energy, whose records carry the period between pulses.
        /// </summary>
        public bool OperatingMode_IsTrueEnergy
        {
            get { return OperatingMode == OperatingMode.Energy; }
        }

        public bool LPEM_Mode_IsSelected
        {
            get { return OperatingMode == OperatingMode.LPEM; }
        }

        public bool SelectedDataFields_HasPeriod
        {
            get { return OperatingMode_IsTrueEnergy; }
        }

        public MeasurementChannelFlags SelectedChannel
        {
            get { return Get(SCPI.Channel).Trim() == SCPI.HighChannel ? MeasurementChannelFlags.HighSpeed : MeasurementChannelFlags.LowSpeed; }
        }

        public bool HighSpeedChannel_IsSelected
        {
            get { return SelectedChannel == MeasurementChannelFlags.HighSpeed; }
            set { Set(SCPI.Channel, value ? SCPI.HighChannel : SCPI.LowChannel, RangeSettings.Concat(TriggerLevelSettings).Append(SCPI.Snapshot).ToArray()); }
        }

        public bool HighSpeedAllowed
        {
            get { return (Sensor.Channels & MeasurementChannelFlags.HighSpeed) != 0; }
        }

        public bool IsDualSpeed
        {
            get { return Sensor.Channels == (MeasurementChannelFlags.HighSpeed | MeasurementChannelFlags.LowSpeed); }
        }

        public bool OnlyHighSpeedAllowed
        {
            get { return Sensor.Channels == MeasurementChannelFlags.HighSpeed; }
        }

        public RangeTable RangeTable { get; private set; }

        public PhysicalUnits RangeTablePhysicalUnits
        {
            get
            {
                switch (OperatingMode)
                {
                    case OperatingMode.Energy:
                    case OperatingMode.LPEM:
                        return PhysicalUnits.Joules;
                    case OperatingMode.Voltage:
                        // The low-speed channel measures power in voltage mode.
                        return HighSpeedChannel_IsSelected ? PhysicalUnits.Volts : PhysicalUnits.Watts;
                    default:
                        return PhysicalUnits.Watts;
                }
            }
        }

        /// <summary>
        /// The range of the selected channel; 0 is auto range.
        /// </summary>
        public double SelectedRange
        {
            get { return GetReal(SCPI.Range); }
            set { Set(SCPI.Range, value, TriggerLevelSettings.Append(SCPI.Snapshot).ToArray()); }
        }

        public bool AutoRangeSelected
        {
            get { return SelectedRange == 0; }
        }

        /// <summary>
        /// The range last used on the high-speed channel.
        /// </summary>
        public double SelectedRange_HighSpeed
        {
            get { return double.IsNaN(rangeHighSpeed) ? SelectedRange : rangeHighSpeed; }
        }

        public double SelectedRange_LowSpeed
        {
            get { return double.IsNaN(rangeLowSpeed) ? SelectedRange : rangeLowSpeed; }
        }

        public void ReloadSelectedChannelAndRange()
        {
            if (IsOpen)
            {
                lock (IoLock)
                {
                    Read(RangeSettings);
                    MakeTables();
                }
            }
        }

        #endregion

        #region Wavelengths and corrections

        public WavelengthsTable WavelengthsTable { get; private set; }

        /// <summary>
        /// The wavelength, in nm, that the meter corrects for.
        /// </summary>
        public uint WavelengthCorrection
        {
            get { return GetUInt(SCPI.Wavelength); }
            set { Set(SCPI.Wavelength, value); }
        }

        public bool AreaCorrection_Enabled
        {
            get { return GetBool(SCPI.Area); }
            set { Set(SCPI.Area, value); }
        }

        /// <summary>
        /// True when AreaCorrectionValue is a diameter in mm, false when it is an area in mm².
        /// </summary>
        public bool AreaCorrectionIsDiameter
        {
            get { return GetBool(SCPI.AreaIsDiameter); }
            set { Set(SCPI.AreaIsDiameter, value); }
        }

        public double AreaCorrectionValue
        {
            get { return GetReal(SCPI.AreaValue); }
            set { Set(SCPI.AreaValue, value); }
        }

        public double MinAreaCorrectionDiameter
        {
            get { return (GetLimits(SCPI.DiameterLimits) ?? new double[2])[0]; }
        }

        public double MaxAreaCorrectionDiameter
        {
            get { return (GetLimits(SCPI.DiameterLimits) ?? new double[2])[1]; }
        }

        /// <summary>
        /// The area in mm² of a circle of the diameter in mm.
        /// </summary>
        private static double AreaOfDiameter(double diameter)
        {
            return Math.PI * diameter * diameter / 4;
        }

        public string AreaCorrectionValue_Validate(string text)
        {
            double value;
            if (!FromUser.Real(text, out value))
            {
                return "Enter a number";
            }
            if (!(value > 0))
            {
                return "The correction value must be greater than 0";
            }
            double[] limits = GetLimits(SCPI.DiameterLimits);
            if (limits == null)
            {
                return null;
            }
            if (AreaCorrectionIsDiameter)
            {
                return InRange(value, limits[0], limits[1], "The diameter must be between {0} and {1} mm");
            }
            return InRange(value, AreaOfDiameter(limits[0]), AreaOfDiameter(limits[1]), "The area must be between {0} and {1} mm²");
        }

        private static string InRange(double value, double minimum, double maximum, string message)
        {
            if (value < minimum || value > maximum)
            {
                return string.Format(message, minimum.ToString("G4"), maximum.ToString("G4"));
            }
            return null;
        }

        public bool GainCompensation_Enabled
        {
            get { return GetBool(SCPI.Gain); }
            set { Set(SCPI.Gain, value); }
        }

        public double GainCompensationFactor
        {
            get { return GetReal(SCPI.GainFactor); }
            set { Set(SCPI.GainFactor, value); }
        }

        public static string GainCompensationFactor_Validate(string text)
        {
            double value;
            if (!FromUser.Real(text, out value))
            {
                return "Enter a number";
            }
            return InRange(value, MinimumGainFactor, MaximumGainFactor, "The gain factor must be between {0} and {1}");
        }

        public bool Speedup_Enabled
        {
            get { return GetBool(SCPI.Speedup); }
            set { Set(SCPI.Speedup, value); }
        }

        public bool SmoothingEnabled
        {
            get { return GetBool(SCPI.Smoothing); }
            set { Set(SCPI.Smoothing, value); }
        }

        public AnalogOutputLevel AnalogOutputLevel
        {
            get { return SCPI.FromWord<AnalogOutputLevel>(Get(SCPI.AnalogOutput), SCPI.LevelWords); }
            set { Set(SCPI.AnalogOutput, SCPI.Word(value, SCPI.LevelWords)); }
        }

        public bool Decimation_Enabled
        {
            get { return GetBool(SCPI.Decimation); }
            set { Set(SCPI.Decimation, value); }
        }

        /// <summary>
        /// One sample of every DecimationRate is kept.
        /// </summary>
        public uint DecimationRate
        {
            get { return GetUInt(SCPI.DecimationRate); }
            set { Set(SCPI.DecimationRate, value); }
        }

        #endregion

        #region Trigger

        public TriggerSource TriggerSource
        {
            get { return SCPI.FromWord<TriggerSource>(Get(SCPI.TriggerSource), SCPI.SourceWords); }
            set { Set(SCPI.TriggerSource, SCPI.Word(value, SCPI.SourceWords)); }
        }

        public bool TriggerSource_IsExternal
        {
            get { return TriggerSource == TriggerSource.External; }
        }

        public TriggerSlope TriggerSlope
        {
            get { return SCPI.FromWord<TriggerSlope>(Get(SCPI.TriggerSlope), SCPI.SlopeWords); }
            set { Set(SCPI.TriggerSlope, SCPI.Word(value, SCPI.SlopeWords)); }
        }

        /// <summary>
        /// In µs.
        /// </summary>
        public uint TriggerDelay
        {
            get { return GetUInt(SCPI.TriggerDelay); }
            set { Set(SCPI.TriggerDelay, value); }
        }

        public TriggerLevel_LPEM TriggerLevel_LPEM
        {
            get { return SCPI.FromWord<TriggerLevel_LPEM>(Get(SCPI.TriggerLevelLpem), SCPI.LevelWords); }
            set { Set(SCPI.TriggerLevelLpem, SCPI.Word(value, SCPI.LevelWords)); }
        }

        /// <summary>
        /// In the units of the range.
        /// </summary>
        public double TriggerLevel
        {
            get { return GetReal(SCPI.TriggerLevel); }
            set { Set(SCPI.TriggerLevel, value, SCPI.TriggerPercent); }
        }

        /// <summary>
        /// The trigger level in percent of the range.
        /// </summary>
        public double TriggerLevelPercent
        {
            get { return GetReal(SCPI.TriggerPercent); }
            set { Set(SCPI.TriggerPercent, value, SCPI.TriggerLevel); }
        }

        public double TriggerLevelMinimum
        {
            get { return (GetLimits(SCPI.TriggerLevelLimits) ?? new double[2])[0]; }
        }

        public double TriggerLevelMaximum
        {
            get { return (GetLimits(SCPI.TriggerLevelLimits) ?? new double[2])[1]; }
        }

        public double TriggerLevelPercentMinimum
        {
            get { return (GetLimits(SCPI.TriggerPercentLimits) ?? new double[2])[0]; }
        }

        public double TriggerLevelPercentMaximum
        {
            get { return (GetLimits(SCPI.TriggerPercentLimits) ?? new double[2])[1]; }
        }

        public void ReloadTriggerLevels()
        {
            if (IsOpen)
            {
                lock (IoLock)
                {
                    Read(TriggerLevelSettings);
                }
            }
        }

        public string TriggerLevel_Validate(string text)
        {
            return LimitsCheck(text, SCPI.TriggerLevelLimits, "The trigger level must be between {0} and {1}");
        }

        public string TriggerLevelPercent_Validate(string text)
        {
            return LimitsCheck(text, SCPI.TriggerPercentLimits, "The trigger level must be between {0}% and {1}%");
        }

        /// <summary>
        /// A number inside the limits the meter reported; any number while they are unknown.
        /// </summary>
        private string LimitsCheck(string text, string limitsHeader, string message)
        {
            double value;
            if (!FromUser.Real(text, out value))
            {
                return "Enter a number";
            }
            double[] limits = GetLimits(limitsHeader);
            return limits == null ? null : InRange(value, limits[0], limits[1], message);
        }

        public bool WaitForTriggerEnabled
        {
            get { return GetBool(SCPI.WaitForTrigger); }
            set { Set(SCPI.WaitForTrigger, value); }
        }

        public void ForceTrigger()
        {
            Command(SCPI.ForceTrigger);
        }

        #endregion

        #region Capture settings

        public bool ContinuousMode
        {
            get { return GetBool(SCPI.Continuous); }
            set { Set(SCPI.Continuous, value); }
        }

        /// <summary>
        /// Samples per capture; a capacity below PreTrigger lowers PreTrigger.
        /// </summary>
        public uint Capacity
        {
            get { return GetUInt(SCPI.Capacity); }
            set { Set(SCPI.Capacity, value, SCPI.PreTrigger, SCPI.Snapshot); }
        }

        public uint MaximumCapacity
        {
            get { return GetUInt(SCPI.CapacityMaximum); }
        }

        public uint PreTrigger
        {
            get { return GetUInt(SCPI.PreTrigger); }
            set { Set(SCPI.PreTrigger, value); }
        }

        /// <summary>
        /// The pulse energy window, in µs.
        /// </summary>
        public uint MeasurementWindow
        {
            get { return GetUInt(SCPI.Window); }
            set { Set(SCPI.Window, value); }
        }

        public bool UploadSequenceIDs
        {
            get { return GetBool(SCPI.SequenceIds); }
            set { Set(SCPI.SequenceIds, value); }
        }

        public bool SnapshotModeEnabled
        {
            get { return GetBool(SCPI.Snapshot); }
            set { Set(SCPI.Snapshot, value); }
        }

        public bool SnapshotMode_IsSelected
        {
            get { return SnapshotModeEnabled; }
        }

        public uint SnapshotMaxCapacity
        {
            get { return GetUInt(SCPI.SnapshotMaximum); }
        }

        /// <summary>
        /// Snapshot mode needs power mode, the high-speed channel, a fixed range and a capacity no
        /// larger than SnapshotMaxCapacity.
        /// </summary>
        public bool SnapshotSettingsValid
        {
            get { return OperatingMode_IsPower && HighSpeedChannel_IsSelected && !AutoRangeSelected && Capacity <= SnapshotMaxCapacity; }
        }

        #endregion
    }
}
