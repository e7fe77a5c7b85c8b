/*
 * Checks text the user typed: each check parses it with FromUser, then tests its range, and
 * returns the message for the first failed test or null, while StripSuffix cuts off a trailing
 * unit.
 */
using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Checks of typed text. Each returns the message to show, or null when the text is good.
    /// </summary>
    public static class Validate
    {
        public static string UInt_GZ(string text, out uint value)
        {
            if (!FromUser.UInt32(text, out value))
            {
                return "Enter a whole number";
            }
            if (value == 0)
            {
                return "Must be greater than 0";
            }
            return null;
        }

        public static string UInt32(string text, uint maximum)
        {
            uint value;
            if (!FromUser.UInt32(text, out value))
            {
                return "Enter a whole number";
            }
            // The maximum itself passes: "5" with maximum 5 returns null.
            if (value > maximum)
            {
                return string.Format("Must be no more than {0}", maximum);
            }
            return null;
        }

        public static string Real_GZ(string text, out double value)
        {
            if (!FromUser.Real(text, out value))
            {
                return "Enter a number";
            }
            // Written as !(value > 0) so that NaN, for which every comparison is false, fails
            // along with zero and negatives.
            if (!(value > 0))
            {
                return "Must be greater than 0";
            }
            return null;
        }

        /// <summary>
        /// The text without a unit after the number, e.g. "1064 nm" gives "1064".
        /// </summary>
        public static string StripSuffix(string text)
        {
            if (text == null)
            {
                return "";
            }
            int end = text.Length;
            // Walks back over every trailing non-digit; text with no digit at all leaves end at 0
            // and gives an empty string.
            while (end > 0 && !char.IsDigit(text[end - 1]))
            {
                end--;
            }
            return text.Substring(0, end).Trim();
        }
    }
}
