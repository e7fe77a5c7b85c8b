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
        /// Leaves the polling commands out of the transcript.
        /// </summary>
        public static bool HidePolling { get; set; }
    }
}
