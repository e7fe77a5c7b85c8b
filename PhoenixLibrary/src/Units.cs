using System;

namespace PhoenixLibrary
{
    public enum PhysicalUnits
    {
        None,
        Watts,
        Joules,
        Volts,
        Seconds,
        Frequency,
    }

    /// <summary>
    /// The units of a measurement, per area when area correction is on.
    /// </summary>
    public class Units
    {
        public Units(PhysicalUnits physicalUnits, bool areaCorrection)
        {
            PhysicalUnits = physicalUnits;
            AreaCorrection = areaCorrection;
        }

        public Units(OperatingMode mode, bool areaCorrection)
            : this(FromMode(mode), areaCorrection)
        {
        }

        private static PhysicalUnits FromMode(OperatingMode mode)
        {
            switch (mode)
            {
                case OperatingMode.Energy:
                case OperatingMode.LPEM:
                    return PhysicalUnits.Joules;
                case OperatingMode.Voltage:
                    return PhysicalUnits.Volts;
                default:
                    return PhysicalUnits.Watts;
            }
        }

        /// <summary>
        /// The units of the selected measurement, for the formatters.
        /// </summary>
        public static Units SelectedUnits { get; set; }

        public static Units Watts { get; } = new Units(PhysicalUnits.Watts, false);
        public static Units Joules { get; } = new Units(PhysicalUnits.Joules, false);
        public static Units Seconds { get; } = new Units(PhysicalUnits.Seconds, false);

        public PhysicalUnits PhysicalUnits { get; private set; }
        public bool AreaCorrection { get; private set; }

        // Name and symbol of each PhysicalUnits value, in its order.
        private static readonly string[] Names = { "", "Watts", "Joules", "Volts", "Seconds", "Hertz" };
        private static readonly string[] Symbols = { "", "W", "J", "V", "s", "Hz" };

        /// <summary>
        /// The unit's name, for titles, e.g. "Watts/cm²".
        /// </summary>
        public string Verbose
        {
            get { return Names[(int)PhysicalUnits] + Modifier; }
        }

        /// <summary>
        /// The unit's symbol, e.g. "W".
        /// </summary>
        public string ShortName
        {
            get { return Symbols[(int)PhysicalUnits]; }
        }

        /// <summary>
        /// What follows the symbol, e.g. "/cm²" with area correction.
        /// </summary>
        public string Modifier
        {
            get { return AreaCorrection && PhysicalUnits != PhysicalUnits.None ? "/cm²" : ""; }
        }

        /// <summary>
        /// What follows a value and its SI prefix, e.g. "W/cm²".
        /// </summary>
        public string Suffix
        {
            get { return ShortName + Modifier; }
        }
    }
}
