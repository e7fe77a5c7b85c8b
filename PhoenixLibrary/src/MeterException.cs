using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter refused a command; the message is the meter's, for the user.
    /// </summary>
    public class MeterException : Exception
    {
        public MeterException(string answer)
            : base(MessageOf(answer))
        {
        }

        private static string MessageOf(string answer)
        {
            int comma = answer.IndexOf(',');
            return comma < 0 ? answer : answer.Substring(comma + 1).Trim();
        }
    }
}
