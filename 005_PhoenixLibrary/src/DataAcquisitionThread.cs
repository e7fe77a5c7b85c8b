using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Fills the capture buffer from the meter between Start and Stop.
    /// </summary>
    public class DataAcquisitionThread
    {
        public bool WasTerminated
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The record whose flags made the thread end itself.
        /// </summary>
        public DataRecordSingle TerminationRecord
        {
            get { throw new NotImplementedException(); }
        }
    }
}
