using System.Globalization;

namespace SharedLibrary
{
    /// <summary>
    /// Reads numbers as the user types them, with an SI suffix: "2m" is 0.002, "5k" is 5000.
    /// </summary>
    public static class DoubleValue
    {
        private const string Suffixes = "pnuµmkMG";
        private static readonly int[] Exponents = { -12, -9, -6, -6, -3, 3, 6, 9 };

        /// <summary>
        /// For text already validated by the other overload: malformed text throws.
        /// </summary>
        public static double ConvertWithSuffix(string text)
        {
            double value;
            string diagnostic;
            if (!ConvertWithSuffix(text, out value, out diagnostic))
            {
                throw new System.FormatException(diagnostic + ": \"" + text + "\"");
            }
            return value;
        }

        public static bool ConvertWithSuffix(string text, out double value, out string diagnostic)
        {
            string number = (text ?? "").Trim();
            int exponent = 0;
            int suffix = number.Length > 0 ? Suffixes.IndexOf(number[number.Length - 1]) : -1;
            if (suffix >= 0)
            {
                exponent = Exponents[suffix];
                number = number.Substring(0, number.Length - 1).TrimEnd();
            }
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
            {
                diagnostic = "malformed number";
                return false;
            }
            // Dividing by the power of ten, rather than multiplying by its inexact inverse, gives
            // "2m" exactly as 0.002.
            double scale = System.Math.Pow(10, System.Math.Abs(exponent));
            value = exponent < 0 ? value / scale : value * scale;
            diagnostic = null;
            return true;
        }
    }
}
