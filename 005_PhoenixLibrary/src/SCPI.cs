using System;

namespace PhoenixLibrary
{
    public static partial class SCPI
    {
        /// <summary>
        /// True for the meter's not-available answer.
        /// </summary>
        public static bool IsNA(string reply)
        {
            return reply != null && reply.Trim() == NotAvailable;
        }

        public const string NotAvailable = "NA";
    }
}
