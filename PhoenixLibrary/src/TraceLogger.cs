using System;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Copies every command and answer into the transcript.
    /// </summary>
    public static class TraceLogger
    {
        public static TranscriptBuffer TranscriptBuffer { get; set; }

        /// <summary>
        /// Leaves the polling commands and their answers out of the transcript.
        /// </summary>
        public static bool HidePolling { get; set; }

        internal static void Command(string command, bool polling)
        {
            Add("> " + command, polling);
        }

        internal static void Answer(string answer, bool polling)
        {
            Add("< " + answer, polling);
        }

        /// <summary>
        /// A remark of the program's own, such as a command that got no answer.
        /// </summary>
        internal static void Note(string text)
        {
            Add("# " + text, false);
        }

        private static void Add(string line, bool polling)
        {
            var buffer = TranscriptBuffer;
            if (buffer != null && !(polling && HidePolling))
            {
                buffer.Add(line);
            }
        }
    }
}
