using System;
using System.Globalization;

namespace PhoenixLibrary
{
    /// <summary>
    /// Reads a number with an SI prefix after it, e.g. "2m" is 0.002 and "1.5 k" is 1500.
    /// </summary>
    public static class ScaleFactor
    {
        private const string Prefixes = "pnuµmkMG";
        private static readonly double[] Factors = { 1e-12, 1e-9, 1e-6, 1e-6, 1e-3, 1e3, 1e6, 1e9 };

        public static double Parse(string text)
        {
            double value;
            if (!TryParse(text, out value))
            {
                throw new FormatException(string.Format("\"{0}\" is not a number", text));
            }
            return value;
        }

        /// <summary>
        /// Zero and negative values are accepted.
        /// </summary>
        public static bool TryParse(string text, out double value)
        {
            value = 0;
            if (text == null)
            {
                return false;
            }
            text = text.Trim();
            double factor = 1;
            int prefix = text.Length > 0 ? Prefixes.IndexOf(text[text.Length - 1]) : -1;
            if (prefix >= 0)
            {
                factor = Factors[prefix];
                text = text.Substring(0, text.Length - 1).TrimEnd();
            }
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                return false;
            }
            value *= factor;
            return true;
        }
    }
}
