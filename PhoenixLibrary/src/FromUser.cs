using System;
using System.Globalization;

namespace PhoenixLibrary
{
    /// <summary>
    /// Reads numbers the user typed, in the user's culture.
    /// </summary>
    public static class FromUser
    {
        /// <summary>
        /// For text that has already passed validation; other text throws FormatException.
        /// </summary>
        public static uint Uint(string text)
        {
            return uint.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture);
        }

        public static bool UInt32(string text, out uint value)
        {
            value = 0;
            return text != null && uint.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }

        /// <summary>
        /// For text that has already passed validation; other text throws FormatException.
        /// </summary>
        public static double Real(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        public static bool Real(string text, out double value)
        {
            value = 0;
            return text != null && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
