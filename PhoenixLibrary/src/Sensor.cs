/*
 * Turns the meter's raw, comma-separated answers about its sensor into typed properties. The info
 * answer is split into up to four fields: type, model, serial number and a qualifier. The channel
 * answer becomes speed flags, and the mode answer becomes the operating modes that SCPI
 * recognises. The feature answer is kept as upper-cased words for Has to look up. A null or
 * not-available answer yields empty defaults, which is how NoSensor gets its state.
 */
using System;
using System.Linq;

namespace PhoenixLibrary
{
    /// <summary>
    /// The sensor attached to the meter: its identity, channels, modes and features.
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// Built from four null answers, so its type is SensorType.NoSensor, its strings are empty,
        /// and it has no channels, modes or features.
        /// </summary>
        internal static readonly Sensor NoSensor = new Sensor(null, null, null, null);

        private readonly string[] features;

        /// <summary>
        /// From the answers to SENS:INFO?, SENS:CHAN?, SENS:MODE? and SENS:FEAT?.
        /// </summary>
        internal Sensor(string info, string channels, string modes, string features)
        {
            // Splitting into at most four parts keeps any further commas inside the qualifier,
            // e.g. "A,B,C,D,E" gives the qualifier "D,E".
            string[] parts = SCPI.IsNA(info) || info == null ? new string[0] : info.Split(new[] { ',' }, 4);
            SensorType = parts.Length > 0 ? SCPI.FromWord<SensorType>(parts[0], SCPI.SensorTypeWords) : SensorType.NoSensor;
            ModelName = parts.Length > 1 ? parts[1].Trim() : "";
            SerialNumber = parts.Length > 2 ? parts[2].Trim() : "";
            string qualifier = parts.Length > 3 ? parts[3].Trim() : "";
            // With qualifier "D" this reads "<type>, D"; with no fourth field it is the type name
            // alone.
            SensorTypeAndQualifier = qualifier.Length > 0 ? SensorType + ", " + qualifier : SensorType.ToString();

            string[] channelWords = Words(channels);
            // Words upper-cases every word, so the channel constants match only in their
            // upper-case form; any other words are ignored.
            Channels = (channelWords.Contains(SCPI.LowChannel) ? MeasurementChannelFlags.LowSpeed : MeasurementChannelFlags.None)
                     | (channelWords.Contains(SCPI.HighChannel) ? MeasurementChannelFlags.HighSpeed : MeasurementChannelFlags.None);
            // Words not in ModeWords are dropped before FromWord sees them; the answer's order and
            // any duplicates are kept.
            Modes = Words(modes).Where(word => SCPI.ModeWords.Contains(word))
                                .Select(word => SCPI.FromWord<OperatingMode>(word, SCPI.ModeWords)).ToArray();
            this.features = Words(features);
        }

        /// <summary>
        /// "a,,b" gives "A","B", but "a, ,b" gives "A","","B", since a blank entry is not empty
        /// until trimmed.
        /// </summary>
        private static string[] Words(string answer)
        {
            if (answer == null || SCPI.IsNA(answer))
            {
                return new string[0];
            }
            return answer.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                         .Select(word => word.Trim().ToUpperInvariant()).ToArray();
        }

        public SensorType SensorType { get; private set; }
        public string ModelName { get; private set; }
        public string SerialNumber { get; private set; }
        public string SensorTypeAndQualifier { get; private set; }

        internal MeasurementChannelFlags Channels { get; private set; }
        internal OperatingMode[] Modes { get; private set; }

        /// <summary>
        /// Case-sensitive against the upper-cased words, so a feature is found only when passed in
        /// upper case.
        /// </summary>
        internal bool Has(string feature)
        {
            return features.Contains(feature);
        }
    }
}
