using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Keeps the errors the program reports, for the error log window.
    /// </summary>
    public class ErrorLogger
    {
        public void ReportError(string format, params object[] args)
        {
            throw new NotImplementedException();
        }
    }
}
