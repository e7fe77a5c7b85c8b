using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PhoenixLibrary
{
    /// <summary>
    /// The Settings strings kept in the user settings: one "name=value" line per property, in the
    /// invariant culture, so they read back the same on any machine.
    /// </summary>
    internal static class KeyValueSettings
    {
        internal static string Join(params (string Name, object Value)[] pairs)
        {
            var text = new StringBuilder();
            foreach (var (name, value) in pairs)
            {
                string s = value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                    : value is DateTime t ? t.Ticks.ToString(CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                text.Append(name).Append('=').Append(s).Append('\n');
            }
            return text.ToString();
        }

        private static Dictionary<string, string> Split(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in (text ?? "").Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return values;
        }

        /// <summary>
        /// Reads the values with apply; an empty or unreadable text changes nothing, so apply
        /// reads every value before it assigns any.
        /// </summary>
        internal static void Apply(string text, Action<Dictionary<string, string>> apply)
        {
            try
            {
                apply(Split(text));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
            }
        }

        /// <summary>
        /// The named value, or fallback when it is absent; throws FormatException (or
        /// ArgumentException for an enum) when it does not read as a T.
        /// </summary>
        internal static T Get<T>(this Dictionary<string, string> values, string name, T fallback)
        {
            if (!values.TryGetValue(name, out string s))
            {
                return fallback;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), s);
            }
            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)new DateTime(long.Parse(s, CultureInfo.InvariantCulture));
            }
            return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
