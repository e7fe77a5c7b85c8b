using System;
using System.Globalization;
using System.Linq;

// The meter's command set (identity, sensor, settings, status)
// ============================================================
// Plain text on the serial line (115200 baud, 8N1): one command per line, ended by "\n" (the meter
// also takes "\r\n"). A header is case-blind; a query ends in "?"; parameters follow the header
// after a space, separated by commas. Numbers use "." as decimal point; switches are 1 or 0.
//
// Every line gets exactly one answer line:
//   a query       its value, or NA when the value does not exist (e.g. no sensor is attached)
//   a command     OK
//   refused       ERR <code>,<message>   (100 unknown command, 101 malformed, 201 out of range,
//                 202 not in / already in the table, 203 not offered by the sensor,
//                 204 not allowed in this state, 300 no sensor). The message is for the user.
//
// Identity and status
//   *IDN?                  system type,serial number,firmware version (major.minor)
//   SYST:STAT?             status register, hex (SystemStatusFlags)
//   SYST:FAUL?             fault register, hex (SystemFaultBits)
//   SYST:SENS?             SLEEP (searching for a sensor) | MUTE (inspecting one) | READY
//   SYST:REST              restores the factory settings
//   SYST:ZERO:BASE?        the ambient offset measured by the last zeroing, in W
// Sensor
//   SENS:INFO?             type,model,serial number,qualifier; type NONE | THERMO | PMPRO | PYRO |
//                          OPTICAL | QUAD (the qualifier is free text and may hold commas)
//   SENS:CHAN?             the channels it has: LOW, HIGH or LOW,HIGH
//   SENS:MODE?             the modes it offers, from POW, ENER, LPEM, VOLT
//   SENS:FEAT?             what else it has, from TEMP, SPEEDUP, SMOOTH, AOUT, FASTENERGY (may be empty)
// Settings: each "<header> <value>" sets, "<header>?" queries.
//   CONF:MODE              POW | ENER | LPEM | VOLT
//   CONF:CHAN              LOW | HIGH; each channel keeps its own range
//   CONF:RANG              the range of the selected channel, one of CONF:RANG:LIST? (0 = auto)
//   CONF:RANG:LIST?        the ranges of the selected channel
//   CONF:WAV               wavelength in nm, within CONF:WAV:LIM?
//   CONF:WAV:LIST?         the sensor's calibrated wavelengths
//   CONF:WAV:USER?         the wavelengths the user added (an empty line when none)
//   CONF:WAV:USER:ADD n    adds one; CONF:WAV:USER:DEL n removes one
//   CONF:WAV:LIM?          min,max nm
//   CONF:AREA              area correction on (1) or off (0)
//   CONF:AREA:DIAM         1: CONF:AREA:VAL is a diameter in mm; 0: an area in mm²
//   CONF:AREA:VAL          the correction value
//   CONF:AREA:DIAM:LIM?    min,max diameter in mm (the area limits follow from them)
//   CONF:GAIN, CONF:GAIN:FACT   gain compensation on/off, and its factor (0.001 to 1000)
//   CONF:SPUP, CONF:SMOO   speedup, smoothing on/off
//   CONF:AOUT              LOW | HIGH analog output level
//   CONF:DEC, CONF:DEC:RATE     decimation on/off, and its rate (keep 1 sample of n)
//   CONF:CONT              continuous mode on/off
//   CONF:CAP, CONF:PRET    capture capacity and pretrigger, in samples; CONF:CAP:MAX? is the largest
//                          capacity; a capacity below the pretrigger lowers the pretrigger
//   CONF:SNAP              snapshot mode on/off; needs power mode, the high-speed channel, a fixed
//                          range and a capacity no larger than CONF:SNAP:MAX?
//   CONF:WIND              the pulse energy window in µs (25 to 10000000)
//   CONF:SEQ               sequence ids in the records on/off
//   TRIG:SOUR              INT | EXT
//   TRIG:SLOP              POS | NEG
//   TRIG:DEL               trigger delay in µs (0 to 1000)
//   TRIG:LEV               trigger level, in the units of the range; TRIG:LEV:LIM? gives min,max
//   TRIG:LEV:PCT           the same level in percent of the range; TRIG:LEV:PCT:LIM? gives min,max.
//                          The meter keeps the percent, so a new range changes the level.
//   TRIG:LPEM              LOW | HIGH trigger level in long pulse energy mode
//   TRIG:WAIT              wait for trigger on/off
//   TRIG:FORC              forces a trigger
// The acquisition's commands (start, stop, records, polling, zeroing) are listed in the other part
// of this class.
namespace PhoenixLibrary
{
    public static partial class SCPI
    {
        /// <summary>
        /// True for the meter's not-available answer.
        /// </summary>
        public static bool IsNA(string reply)
        {
            return reply != null && reply.Trim() == NotAvailable;
        }

        internal const string NotAvailable = "NA";
        internal const string ErrorPrefix = "ERR";

        internal const string Identity = "*IDN";
        internal const string Status = "SYST:STAT";
        internal const string Faults = "SYST:FAUL";
        internal const string SensorStateQuery = "SYST:SENS";
        internal const string Restore = "SYST:REST";
        internal const string ZeroBaseline = "SYST:ZERO:BASE";

        internal const string SensorInfo = "SENS:INFO";
        internal const string SensorChannels = "SENS:CHAN";
        internal const string SensorModes = "SENS:MODE";
        internal const string SensorFeatures = "SENS:FEAT";

        internal const string Mode = "CONF:MODE";
        internal const string Channel = "CONF:CHAN";
        internal const string Range = "CONF:RANG";
        internal const string RangeList = "CONF:RANG:LIST";
        internal const string Wavelength = "CONF:WAV";
        internal const string WavelengthList = "CONF:WAV:LIST";
        internal const string WavelengthUser = "CONF:WAV:USER";
        internal const string WavelengthAdd = "CONF:WAV:USER:ADD";
        internal const string WavelengthDelete = "CONF:WAV:USER:DEL";
        internal const string WavelengthLimits = "CONF:WAV:LIM";
        internal const string Area = "CONF:AREA";
        internal const string AreaIsDiameter = "CONF:AREA:DIAM";
        internal const string AreaValue = "CONF:AREA:VAL";
        internal const string DiameterLimits = "CONF:AREA:DIAM:LIM";
        internal const string Gain = "CONF:GAIN";
        internal const string GainFactor = "CONF:GAIN:FACT";
        internal const string Speedup = "CONF:SPUP";
        internal const string Smoothing = "CONF:SMOO";
        internal const string AnalogOutput = "CONF:AOUT";
        internal const string Decimation = "CONF:DEC";
        internal const string DecimationRate = "CONF:DEC:RATE";
        internal const string Continuous = "CONF:CONT";
        internal const string Capacity = "CONF:CAP";
        internal const string CapacityMaximum = "CONF:CAP:MAX";
        internal const string PreTrigger = "CONF:PRET";
        internal const string Snapshot = "CONF:SNAP";
        internal const string SnapshotMaximum = "CONF:SNAP:MAX";
        internal const string Window = "CONF:WIND";
        internal const string SequenceIds = "CONF:SEQ";
        internal const string TriggerSource = "TRIG:SOUR";
        internal const string TriggerSlope = "TRIG:SLOP";
        internal const string TriggerDelay = "TRIG:DEL";
        internal const string TriggerLevel = "TRIG:LEV";
        internal const string TriggerLevelLimits = "TRIG:LEV:LIM";
        internal const string TriggerPercent = "TRIG:LEV:PCT";
        internal const string TriggerPercentLimits = "TRIG:LEV:PCT:LIM";
        internal const string TriggerLevelLpem = "TRIG:LPEM";
        internal const string WaitForTrigger = "TRIG:WAIT";
        internal const string ForceTrigger = "TRIG:FORC";

        // The words of the enumerations, indexed by their values.
        internal static readonly string[] SensorTypeWords = { "NONE", "THERMO", "PMPRO", "PYRO", "OPTICAL", "QUAD" };
        internal static readonly string[] SensorStateWords = { "", "SLEEP", "MUTE", "READY" };
        internal static readonly string[] ModeWords = { "POW", "ENER", "LPEM", "VOLT" };
        internal static readonly string[] SourceWords = { "INT", "EXT" };
        internal static readonly string[] SlopeWords = { "POS", "NEG" };
        internal static readonly string[] LevelWords = { "LOW", "HIGH" };

        internal const string LowChannel = "LOW";
        internal const string HighChannel = "HIGH";

        internal static string Bool(bool value)
        {
            return value ? "1" : "0";
        }

        internal static string Real(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static bool TryReal(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The numbers of a comma list; none for NA or an empty answer.
        /// </summary>
        internal static double[] Reals(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || IsNA(text))
            {
                return new double[0];
            }
            return text.Split(',').Select(item => double.Parse(item, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        internal static string Word<T>(T value, string[] words) where T : struct, Enum
        {
            return words[Convert.ToInt32(value)];
        }

        /// <summary>
        /// The value of a word; the first value for an unknown word.
        /// </summary>
        internal static T FromWord<T>(string word, string[] words) where T : struct, Enum
        {
            int index = Array.IndexOf(words, (word ?? "").Trim().ToUpperInvariant());
            return (T)Enum.ToObject(typeof(T), Math.Max(index, 0));
        }
    }
}
