using System;

namespace PhoenixLibrary
{
    public static class Timestamper
    {
        /// <summary>
        /// Takes the sample period of the buffer just attached.
        /// </summary>
        public static void SetSamplePeriod(CaptureBuffer buffer)
        {
            throw new NotImplementedException();
        }
    }
}
