using System;
using System.Globalization;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// How many digits numbers are shown with.
    /// </summary>
    public enum NumberResolution
    {
        Digits3 = 3,
        Digits4 = 4,
        Digits5 = 5,
        Digits6 = 6,
    }

    /// <summary>
    /// The program's number formats. Resolution applies to all of them: the significant digits of
    /// scaled values, the decimals of fixed ones. Numbers are written in the user's culture, as
    /// FromUser and ScaleFactor read them back, and with no group separators.
    /// </summary>
    public static class ValueFormatter
    {
        // The SI prefixes from 1e-12 to 1e9; ScaleFactor and DoubleValue read the same letters.
        private static readonly string[] Prefixes = { "p", "n", "µ", "m", "", "k", "M", "G" };
        private const int SmallestExponent = -12;
        private const int LargestExponent = 9;

        public static NumberResolution Resolution { get; set; } = NumberResolution.Digits4;

        /// <summary>
        /// The digits of Resolution; a value read from the settings that names no resolution gives
        /// the default.
        /// </summary>
        private static int Digits
        {
            get { return Enum.IsDefined(typeof(NumberResolution), Resolution) ? (int)Resolution : (int)NumberResolution.Digits4; }
        }

        private static CultureInfo Culture
        {
            get { return CultureInfo.CurrentCulture; }
        }

        /// <summary>
        /// Fixed point, with no more decimals than the resolution and no trailing zeros.
        /// </summary>
        public static string FormatReal(double value)
        {
            return value.ToString("0." + new string('#', Digits), Culture);
        }

        public static string Format(uint value)
        {
            return value.ToString(Culture);
        }

        public static string Format(int value)
        {
            return value.ToString(Culture);
        }

        /// <summary>
        /// The value with the SI prefix that suits its magnitude and the units, e.g. "12.5 mW".
        /// </summary>
        public static string FormatWithSuffix(this double value, Units units)
        {
            string prefix;
            string number = Scale(value, out prefix, false);
            return number + " " + prefix + (units == null ? "" : units.Suffix);
        }

        /// <summary>
        /// A time on the trend axis, as the seconds that SharedLibrary's ToSeconds gives; in pyro
        /// mode the pulse number.
        /// </summary>
        public static string FormatWithSuffix(DateTime time, bool pyroMode, bool withSuffix)
        {
            double seconds = time.ToSeconds();
            if (pyroMode)
            {
                return FormatPulseNumber(seconds);
            }
            return withSuffix ? FormatWithSuffix(seconds, Units.Seconds) : FormatReal(seconds);
        }

        /// <summary>
        /// The number of the pulse at the time: pulses lie one sample period apart (Timestamper).
        /// </summary>
        internal static string FormatPulseNumber(double seconds)
        {
            double period = Timestamper.SamplePeriod;
            return Math.Round(period > 0 ? seconds / period : seconds).ToString("0", Culture);
        }

        /// <summary>
        /// The smallest magnitude that fixed format shows as other than zero.
        /// </summary>
        public static double SmallestNonZero()
        {
            return Math.Pow(10, -Digits);
        }

        public static string FormatScientific(double value)
        {
            return value.ToString("E" + (Digits - 1), Culture);
        }

        /// <summary>
        /// The value scaled by an SI prefix, whose name ScaleFactorName then holds. The digits are
        /// kept to the resolution, trailing zeros included, so the display does not jump about.
        /// </summary>
        public static string FormatMinMaxScaled(double value)
        {
            string prefix;
            string number = Scale(value, out prefix, true);
            ScaleFactorName = prefix;
            return number;
        }

        public static string ScaleFactorName { get; private set; } = "";

        /// <summary>
        /// A ratio as a percent: 0.25 gives "25%".
        /// </summary>
        public static string FormatPercentWithSuffix(double ratio)
        {
            return FormatReal(ratio * 100) + "%";
        }

        /// <summary>
        /// The value rounded to the resolution's significant digits and divided by the SI prefix
        /// that brings it between 1 and 1000 (within the prefixes there are).
        /// </summary>
        private static string Scale(double value, out string prefix, bool keepTrailingZeros)
        {
            int digits = Digits;
            int exponent = 0;
            double rounded = value;
            if (value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                // Rounding first lets 999.96 become "1.000 k" rather than "1000.0".
                double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) - digits + 1);
                rounded = Math.Round(value / step) * step;
                exponent = (int)Math.Floor(Math.Log10(Math.Abs(rounded)) / 3) * 3;
                exponent = Math.Max(SmallestExponent, Math.Min(LargestExponent, exponent));
            }
            // Multiplying by an exact power of ten, rather than dividing by an inexact one, keeps
            // 0.0125 as 12.5.
            double scaled = exponent < 0 ? rounded * Math.Pow(10, -exponent) : rounded / Math.Pow(10, exponent);
            int integerDigits = scaled == 0 || double.IsNaN(scaled) || double.IsInfinity(scaled)
                ? 1 : Math.Max(1, (int)Math.Floor(Math.Log10(Math.Abs(scaled))) + 1);
            int decimals = Math.Max(0, digits - integerDigits);
            prefix = Prefixes[(exponent - SmallestExponent) / 3];
            return scaled.ToString(keepTrailingZeros ? "F" + decimals : "0." + new string('#', decimals), Culture);
        }
    }

    public static class DateTimeFormatExtensions
    {
        /// <summary>
        /// The time of day with microseconds, e.g. "00:00:01.250000".
        /// </summary>
        public static string ToStringMicrosec(this DateTime time)
        {
            return time.ToString("HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Formats values with the SI prefix that suits their magnitude, in the units set here.
    /// </summary>
    public class MagnitudeConverter : IValueFormatter
    {
        public static Units Units { get; set; }

        public string Format(double value)
        {
            return ValueFormatter.FormatWithSuffix(value, Units);
        }
    }

    /// <summary>
    /// Formats seconds on the time axis; in pyro mode the axis shows pulse numbers.
    /// </summary>
    public class SecondsConverter : IValueFormatter
    {
        public static bool PyroMode { get; set; }

        public string Format(double value)
        {
            return PyroMode ? ValueFormatter.FormatPulseNumber(value) : ValueFormatter.FormatWithSuffix(value, Units.Seconds);
        }
    }
}
