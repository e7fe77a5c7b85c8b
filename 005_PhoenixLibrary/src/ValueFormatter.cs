using System;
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
    /// The program's number formats. Resolution applies to all of them.
    /// </summary>
    public static class ValueFormatter
    {
        public static NumberResolution Resolution { get; set; }

        public static string FormatReal(double value)
        {
            throw new NotImplementedException();
        }

        public static string Format(uint value)
        {
            throw new NotImplementedException();
        }

        public static string Format(int value)
        {
            throw new NotImplementedException();
        }

        public static string FormatWithSuffix(this double value, Units units)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A time on the trend axis; in pyro mode a pulse number.
        /// </summary>
        public static string FormatWithSuffix(DateTime time, bool pyroMode, bool withSuffix)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The smallest magnitude that fixed format shows as other than zero.
        /// </summary>
        public static double SmallestNonZero()
        {
            throw new NotImplementedException();
        }

        public static string FormatScientific(double value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The value scaled by an SI prefix, whose name ScaleFactorName then holds.
        /// </summary>
        public static string FormatMinMaxScaled(double value)
        {
            throw new NotImplementedException();
        }

        public static string ScaleFactorName
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// A ratio as a percent: 0.25 gives "25%".
        /// </summary>
        public static string FormatPercentWithSuffix(double ratio)
        {
            throw new NotImplementedException();
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time with microseconds.
        /// </summary>
        public static string ToStringMicrosec(this DateTime time)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
    }
}
