using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The meter refused a command; the message is the meter's, for the user.
    /// </summary>
    public class MeterException : Exception
    {
        public MeterException(string command, string answer)
            : base(MessageOf(answer))
        {
            Command = command;
            int code;
            int comma = answer.IndexOf(',');
            string number = comma < 0 ? answer.Substring(SCPI.ErrorPrefix.Length) : answer.Substring(SCPI.ErrorPrefix.Length, comma - SCPI.ErrorPrefix.Length);
            Code = int.TryParse(number.Trim(), out code) ? code : 0;
        }

        public string Command { get; private set; }
        public int Code { get; private set; }

        private static string MessageOf(string answer)
        {
            int comma = answer.IndexOf(',');
            return comma < 0 ? answer : answer.Substring(comma + 1).Trim();
        }
    }
}
