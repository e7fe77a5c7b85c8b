using System;
using System.Globalization;

namespace PhoenixLibrary
{
    /// <summary>
    /// Reads the numbers in the meter's answers, which never depend on the user's culture.
    /// </summary>
    public static class FromDevice
    {
        /// <summary>
        /// Hexadecimal, with or without a leading 0x.
        /// </summary>
        public static uint Hex(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            return uint.Parse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }
    }
}
