using System;

namespace SharedLibrary
{
    public static class MathExtensions
    {
        /// <summary>
        /// A 1, 2 or 5 times a power of ten spacing that divides 0..maximum into about ten ticks.
        /// </summary>
        public static double MinorTicks(double maximum)
        {
            double rough = Math.Abs(maximum) / 10;
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double step = rough / power;
            return (step < 1.5 ? 1 : step < 3.5 ? 2 : step < 7.5 ? 5 : 10) * power;
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }

    /// <summary>
    /// A time as seconds, for values that must be plain doubles (e.g. the horizontal scale).
    /// </summary>
    public static class DateTimeExtensions
    {
        // A recent epoch keeps the seconds small enough for a double to hold microseconds.
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static double ToSeconds(this DateTime time)
        {
            return (time - Epoch).Ticks / (double)TimeSpan.TicksPerSecond;
        }

        public static DateTime FromSeconds(this double seconds)
        {
            return Epoch.AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }
    }
}
