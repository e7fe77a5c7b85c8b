using System;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Keeps the errors the program reports, one timestamped line each, for the error log window.
    /// Reports may come from any thread.
    /// </summary>
    public class ErrorLogger : IErrorReporter
    {
        /// <summary>
        /// The lines so far; its TextAdded tells of each new one.
        /// </summary>
        public TranscriptBuffer TranscriptBuffer { get; } = new TranscriptBuffer();

        public void ReportError(string format, params object[] args)
        {
            string text;
            try
            {
                text = string.Format(format, args);
            }
            catch (FormatException)
            {
                // A report is never lost to its own format: the parts are kept as they came.
                text = format + " " + string.Join(", ", args);
            }
            TranscriptBuffer.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + text);
        }
    }
}
