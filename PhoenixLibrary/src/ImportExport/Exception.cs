using System;

namespace PhoenixLibrary.ImportExport
{
    /// <summary>
    /// An expected failure of an import or export, whose message is shown as it is.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }
    }
}
