using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Reads a level with an SI prefix after it, e.g. "2m" is 0.002 and "1.5 k" is 1500, as
    /// SharedLibrary's DoubleValue reads it.
    /// </summary>
    public static class ScaleFactor
    {
        public static double Parse(string text)
        {
            return DoubleValue.ConvertWithSuffix(text);
        }

        /// <summary>
        /// Zero and negative values are accepted.
        /// </summary>
        public static bool TryParse(string text, out double value)
        {
            string diagnostic;
            return DoubleValue.ConvertWithSuffix(text, out value, out diagnostic);
        }
    }
}
