/*
 * Provides one shared reporter that forwards error messages to subscribed handlers, and raises an
 * exception when none are subscribed.
 */
using System;

namespace SharedLibrary  
{
    public delegate void ReportError(string format, params object[] args);

    public interface IErrorReporter
    {
        void ReportError(string format, params object[] args);
    }

    public class ErrorReporter : IErrorReporter
    {
        static readonly ErrorReporter current = new ErrorReporter();

        private ErrorReporter()
        {
        }

        public static ErrorReporter Current { get { return current; } }

        public event ReportError ErrorReporters;

        /// <summary>
        /// Handlers receive the raw format and arguments; the formatted text, or a fallback naming
        /// the format failure, is only used in the exception message.
        /// </summary>
        public void ReportError(string format, params object[] args)
        {
            string formatted;
            try
            {
                formatted = string.Format(format, args);
            }
            catch (Exception e)
            {
                formatted = string.Format("ErrorReporter Format exception: {0}, on: {1}", e.Message, format);
            }
            if (ErrorReporters!=null)
            {
                ErrorReporters(format, args);
                return;
            }
            // Reached only when no handler is subscribed to ErrorReporters.
            throw new System.NotSupportedException("ErrorReporter: " + formatted);
        }
    }
}
