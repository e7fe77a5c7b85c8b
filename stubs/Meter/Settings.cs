// Stands in for the meter: its identity, sensor, settings, status and faults, and the commands that
// set and query them. It refuses what the meter refuses: values out of range, choices the sensor
// does not offer, and settings that need a sensor while none is attached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MeterStandIn
{
    public partial class StandInMeter
    {
        public const string SystemType = "PX-2";
        public const string SerialNumber = "1000417";
        public const string Firmware = "2.3";
        public const uint MaximumCapacity = 1000000;
        public const uint SnapshotMaximumCapacity = 250000;
        private const double MinimumTriggerPercent = 1;
        private const double MaximumTriggerPercent = 100;

        public SensorModel Sensor;
        // Bits the acquisition side adds to the status register while it runs.
        public uint AcquisitionStatus;
        // The ambient offset the last zeroing measured, in W.
        public double ZeroBaseline;

        public string Mode;
        public string Channel;
        public Dictionary<string, double> Ranges = new Dictionary<string, double>();
        public uint Wavelength;
        public List<uint> UserWavelengths = new List<uint>();
        public bool AreaCorrection;
        public bool AreaIsDiameter;
        public double AreaValue;
        public bool Gain;
        public double GainFactor;
        public bool Speedup;
        public bool Smoothing;
        public string AnalogOutput;
        public bool Decimation;
        public uint DecimationRate;
        public bool Continuous;
        public uint Capacity;
        public uint PreTrigger;
        public bool Snapshot;
        public uint Window;
        public bool SequenceIds;
        public string TriggerSource;
        public string TriggerSlope;
        public uint TriggerDelay;
        // The meter keeps the trigger level as a percent of the range.
        public double TriggerPercent;
        public string TriggerLevelLpem;
        public bool WaitForTrigger;

        /// <summary>
        /// Plugs a sensor in (or out, for NONE) and takes its factory settings.
        /// </summary>
        public void AttachSensor(string type)
        {
            Sensor = SensorModel.Find(type);
            UserWavelengths.Clear();
            Restore();
        }

        /// <summary>
        /// The factory settings.
        /// </summary>
        public void Restore()
        {
            Mode = Sensor == null ? "POW" : Sensor.Modes[0];
            Channel = Sensor == null ? "LOW" : Sensor.Channels[0];
            Ranges.Clear();
            if (Sensor != null)
            {
                // Auto range where the channel has it, else the largest range.
                Ranges["LOW"] = Sensor.LowRanges.Length == 0 ? 0 : Sensor.LowRanges.Contains(0) ? 0 : Sensor.LowRanges.Max();
                Ranges["HIGH"] = Sensor.HighRanges.Length == 0 ? 0 : Sensor.HighRanges.Max();
            }
            Wavelength = Sensor == null ? 0 : Sensor.DefaultWavelength;
            UserWavelengths.Clear();
            AreaCorrection = false;
            AreaIsDiameter = false;
            AreaValue = 1;
            Gain = false;
            GainFactor = 1;
            Speedup = false;
            Smoothing = false;
            AnalogOutput = "LOW";
            Decimation = false;
            DecimationRate = 1;
            Continuous = true;
            Capacity = 100000;
            PreTrigger = 0;
            Snapshot = false;
            Window = 100;
            SequenceIds = false;
            TriggerSource = "INT";
            TriggerSlope = "POS";
            TriggerDelay = 0;
            TriggerPercent = 10;
            TriggerLevelLpem = "LOW";
            WaitForTrigger = false;
        }

        private void RegisterSettingCommands()
        {
            Register("*IDN", () => string.Join(",", SystemType, SerialNumber, Firmware));
            Register("SYST:STAT", () => "0x" + StatusRegister().ToString("X8"));
            // The stand-in has no faults.
            Register("SYST:FAUL", () => "0x00000000");
            Register("SYST:SENS", () => Sensor == null ? "SLEEP" : "READY");
            commands["SYST:REST"] = parameters => { Restore(); return "OK"; };
            Register("SYST:ZERO:BASE", () => Real(ZeroBaseline));

            Register("SENS:INFO", () => Sensor == null ? "NONE,,," : string.Join(",", Sensor.Type, Sensor.Model, Sensor.Serial, Sensor.Qualifier));
            Register("SENS:CHAN", () => NeedSensor() ? string.Join(",", Sensor.Channels) : "NA");
            Register("SENS:MODE", () => NeedSensor() ? string.Join(",", Sensor.Modes) : "NA");
            Register("SENS:FEAT", () => NeedSensor() ? string.Join(",", Sensor.Features) : "NA");

            Register("CONF:MODE", () => Mode, p => { Mode = Choice(p[0], RequireSensor().Modes, "mode"); CheckSnapshot(); });
            Register("CONF:CHAN", () => Channel, p => { Channel = Choice(p[0], RequireSensor().Channels, "channel"); CheckSnapshot(); });
            Register("CONF:RANG", () => NeedSensor() ? Real(Ranges[Channel]) : "NA", p => SetRange(Number(p[0])));
            Register("CONF:RANG:LIST", () => NeedSensor() ? string.Join(",", ChannelRanges().Select(Real)) : "NA");

            Register("CONF:WAV", () => NeedSensor() ? Wavelength.ToString() : "NA", p => Wavelength = WavelengthInRange(p[0]));
            Register("CONF:WAV:LIST", () => NeedSensor() ? string.Join(",", Sensor.Wavelengths) : "NA");
            Register("CONF:WAV:USER", () => string.Join(",", UserWavelengths.OrderBy(w => w)));
            Register("CONF:WAV:USER:ADD", null, p => AddWavelength(WavelengthInRange(p[0])));
            Register("CONF:WAV:USER:DEL", null, p => DeleteWavelength(Whole(p[0])));
            Register("CONF:WAV:LIM", () => NeedSensor() ? Sensor.MinWavelength + "," + Sensor.MaxWavelength : "NA");

            Register("CONF:AREA", () => Bool(AreaCorrection), p => AreaCorrection = Switch(p[0]));
            Register("CONF:AREA:DIAM", () => Bool(AreaIsDiameter), p => SetAreaIsDiameter(Switch(p[0])));
            Register("CONF:AREA:VAL", () => Real(AreaValue), p => SetAreaValue(Number(p[0])));
            Register("CONF:AREA:DIAM:LIM", () => NeedSensor() ? Real(Sensor.MinDiameter) + "," + Real(Sensor.MaxDiameter) : "NA");

            Register("CONF:GAIN", () => Bool(Gain), p => Gain = Switch(p[0]));
            Register("CONF:GAIN:FACT", () => Real(GainFactor), p => GainFactor = Within(Number(p[0]), 0.001, 1000, "The gain factor"));
            Register("CONF:SPUP", () => Bool(Speedup), p => Speedup = Feature("SPEEDUP", Switch(p[0])));
            Register("CONF:SMOO", () => Bool(Smoothing), p => Smoothing = Feature("SMOOTH", Switch(p[0])));
            Register("CONF:AOUT", () => AnalogOutput, p => AnalogOutput = Choice(p[0], new[] { "LOW", "HIGH" }, "analog output level"));
            Register("CONF:DEC", () => Bool(Decimation), p => Decimation = Switch(p[0]));
            Register("CONF:DEC:RATE", () => DecimationRate.ToString(), p => DecimationRate = (uint)Within(Whole(p[0]), 1, uint.MaxValue, "The decimation rate"));

            Register("CONF:CONT", () => Bool(Continuous), p => Continuous = Switch(p[0]));
            Register("CONF:CAP", () => Capacity.ToString(), p => SetCapacity(Whole(p[0])));
            Register("CONF:CAP:MAX", () => MaximumCapacity.ToString());
            Register("CONF:PRET", () => PreTrigger.ToString(), p => PreTrigger = (uint)Within(Whole(p[0]), 0, Capacity, "The pretrigger"));
            Register("CONF:SNAP", () => Bool(Snapshot), p => SetSnapshot(Switch(p[0])));
            Register("CONF:SNAP:MAX", () => SnapshotMaximumCapacity.ToString());
            Register("CONF:WIND", () => Window.ToString(), p => Window = (uint)Within(Whole(p[0]), 25, 10000000, "The window"));
            Register("CONF:SEQ", () => Bool(SequenceIds), p => SequenceIds = Switch(p[0]));

            Register("TRIG:SOUR", () => TriggerSource, p => TriggerSource = Choice(p[0], new[] { "INT", "EXT" }, "trigger source"));
            Register("TRIG:SLOP", () => TriggerSlope, p => TriggerSlope = Choice(p[0], new[] { "POS", "NEG" }, "trigger slope"));
            Register("TRIG:DEL", () => TriggerDelay.ToString(), p => TriggerDelay = (uint)Within(Whole(p[0]), 0, 1000, "The trigger delay"));
            Register("TRIG:LEV", () => NeedSensor() ? Real(TriggerPercent / 100 * FullScale()) : "NA", p => SetTriggerLevel(Number(p[0])));
            Register("TRIG:LEV:LIM", () => NeedSensor() ? Real(MinimumTriggerPercent / 100 * FullScale()) + "," + Real(MaximumTriggerPercent / 100 * FullScale()) : "NA");
            Register("TRIG:LEV:PCT", () => Real(TriggerPercent), p => TriggerPercent = Within(Number(p[0]), MinimumTriggerPercent, MaximumTriggerPercent, "The trigger level (%)"));
            Register("TRIG:LEV:PCT:LIM", () => Real(MinimumTriggerPercent) + "," + Real(MaximumTriggerPercent));
            Register("TRIG:LPEM", () => TriggerLevelLpem, p => TriggerLevelLpem = Choice(p[0], new[] { "LOW", "HIGH" }, "LPEM trigger level"));
            Register("TRIG:WAIT", () => Bool(WaitForTrigger), p => WaitForTrigger = Switch(p[0]));

            // The stand-in's own command, for the person at the bench: plug a sensor in or out.
            Register("SIM:SENS", null, p => AttachSensor(p[0]));
        }

        public uint StatusRegister()
        {
            // Has a sensor, and it is identified.
            return AcquisitionStatus | (Sensor != null ? 0x0000000Cu : 0);
        }

        private bool NeedSensor()
        {
            return Sensor != null;
        }

        private SensorModel RequireSensor()
        {
            if (Sensor == null)
            {
                throw new Refusal(300, "No sensor is attached");
            }
            return Sensor;
        }

        public double[] ChannelRanges()
        {
            return Channel == "HIGH" ? Sensor.HighRanges : Sensor.LowRanges;
        }

        /// <summary>
        /// The range the trigger level is a percent of: the selected one, or under auto range the
        /// largest.
        /// </summary>
        public double FullScale()
        {
            double range = Ranges[Channel];
            return range > 0 ? range : ChannelRanges().DefaultIfEmpty(0).Max();
        }

        private void SetRange(double range)
        {
            double[] ranges = ChannelRanges();
            int index = Array.FindIndex(ranges, r => Math.Abs(r - range) <= 1e-9 * Math.Max(r, 1e-12));
            if (index < 0)
            {
                throw new Refusal(201, "The range must be one of " + string.Join(", ", ranges.Select(Real)));
            }
            Ranges[Channel] = ranges[index];
            CheckSnapshot();
        }

        private void SetTriggerLevel(double level)
        {
            double full = FullScale();
            Within(level, MinimumTriggerPercent / 100 * full, MaximumTriggerPercent / 100 * full, "The trigger level");
            TriggerPercent = level / full * 100;
        }

        private uint WavelengthInRange(string text)
        {
            RequireSensor();
            return (uint)Within(Whole(text), Sensor.MinWavelength, Sensor.MaxWavelength, "The wavelength (nm)");
        }

        private void AddWavelength(uint wavelength)
        {
            if (Sensor.Wavelengths.Contains(wavelength) || UserWavelengths.Contains(wavelength))
            {
                throw new Refusal(202, wavelength + " nm is already in the table");
            }
            UserWavelengths.Add(wavelength);
        }

        private void DeleteWavelength(uint wavelength)
        {
            if (!UserWavelengths.Remove(wavelength))
            {
                throw new Refusal(202, wavelength + " nm is not a wavelength the user added");
            }
        }

        private double AreaOfDiameter(double diameter)
        {
            return Math.PI * diameter * diameter / 4;
        }

        private void SetAreaIsDiameter(bool isDiameter)
        {
            if (isDiameter)
            {
                RequireSensor();
                Within(AreaValue, Sensor.MinDiameter, Sensor.MaxDiameter, "The correction value, as a diameter (mm),");
            }
            AreaIsDiameter = isDiameter;
        }

        private void SetAreaValue(double value)
        {
            RequireSensor();
            AreaValue = AreaIsDiameter
                ? Within(value, Sensor.MinDiameter, Sensor.MaxDiameter, "The diameter (mm)")
                : Within(value, AreaOfDiameter(Sensor.MinDiameter), AreaOfDiameter(Sensor.MaxDiameter), "The area (mm²)");
        }

        private void SetCapacity(uint capacity)
        {
            Capacity = (uint)Within(capacity, 1, MaximumCapacity, "The capacity");
            PreTrigger = Math.Min(PreTrigger, Capacity);
            CheckSnapshot();
        }

        /// <summary>
        /// Snapshot mode needs power mode, the high-speed channel, a fixed range and a capacity that
        /// fits the meter's snapshot memory.
        /// </summary>
        private bool SnapshotPossible()
        {
            return Sensor != null && Mode == "POW" && Channel == "HIGH" && Ranges[Channel] > 0 && Capacity <= SnapshotMaximumCapacity;
        }

        private void SetSnapshot(bool on)
        {
            if (on && !SnapshotPossible())
            {
                throw new Refusal(204, "Snapshot mode needs power mode, the high-speed channel, a fixed range and a capacity of at most " + SnapshotMaximumCapacity);
            }
            Snapshot = on;
        }

        /// <summary>
        /// A change that leaves snapshot mode impossible ends it.
        /// </summary>
        private void CheckSnapshot()
        {
            Snapshot &= SnapshotPossible();
        }

        private bool Feature(string feature, bool on)
        {
            if (on && !RequireSensor().Features.Contains(feature))
            {
                throw new Refusal(203, "The sensor has no " + feature.ToLowerInvariant());
            }
            return on;
        }

        private static string Choice(string word, string[] choices, string what)
        {
            string choice = choices.FirstOrDefault(c => string.Equals(c, word, StringComparison.OrdinalIgnoreCase));
            if (choice == null)
            {
                throw new Refusal(203, string.Format("The {0} must be one of {1}", what, string.Join(", ", choices)));
            }
            return choice;
        }

        private static double Within(double value, double minimum, double maximum, string what)
        {
            if (value < minimum || value > maximum)
            {
                throw new Refusal(201, string.Format(CultureInfo.InvariantCulture, "{0} must be between {1:G4} and {2:G4}", what, minimum, maximum));
            }
            return value;
        }

        private static double Number(string text)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new Refusal(101, "Not a number: " + text);
            }
            return value;
        }

        private static uint Whole(string text)
        {
            uint value;
            if (!uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                throw new Refusal(101, "Not a whole number: " + text);
            }
            return value;
        }

        private static bool Switch(string text)
        {
            if (text != "0" && text != "1")
            {
                throw new Refusal(101, "Expected 1 or 0, not " + text);
            }
            return text == "1";
        }

        public static string Bool(bool value)
        {
            return value ? "1" : "0";
        }

        public static string Real(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
