using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// While running, copies the newest samples into PreviewBuffer every Period seconds and raises
    /// PreviewUpdate on the thread that created it (the UI thread).
    /// </summary>
    public class PreviewBufferController
    {
        public bool WaitForTriggerMode_IsActive
        {
            get { throw new NotImplementedException(); }
        }

        public DAQ_State DAQ_State
        {
            get { throw new NotImplementedException(); }
        }

        public double Progress
        {
            get { throw new NotImplementedException(); }
        }

        public bool LPEM_Mode_IsSelected
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// How many of CaptureBuffer.EnergyRecords the program has added to Statistics.
        /// </summary>
        public int EnergyRecordsProcessed { get; set; }

        public CaptureBuffer PreviewBuffer
        {
            get { throw new NotImplementedException(); }
        }

        public event Action<PreviewBufferController> PreviewUpdate;

        /// <summary>
        /// Number of preview samples, at most 3000.
        /// </summary>
        public uint Capacity
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Seconds between updates, at least 0.2.
        /// </summary>
        public double Period
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Skips updates while the window is being moved or resized.
        /// </summary>
        public void Suspend()
        {
            throw new NotImplementedException();
        }
    }
}
