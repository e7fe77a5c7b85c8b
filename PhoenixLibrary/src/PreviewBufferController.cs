using System;
using System.Threading;

namespace PhoenixLibrary
{
    /// <summary>
    /// While running, copies the newest samples into PreviewBuffer every Period seconds and raises
    /// PreviewUpdate on the thread that created it (the UI thread), through the
    /// SynchronizationContext it found there.
    /// </summary>
    public class PreviewBufferController
    {
        private readonly CaptureBuffer source;
        private readonly Meter meter;
        private readonly SynchronizationContext context;
        private readonly Timer timer;
        private double period = 0.5;
        private volatile bool running;
        // An update is posted and not yet run; ticks meanwhile are dropped.
        private volatile bool pending;
        private DateTime suspendedUntil;

        internal PreviewBufferController(CaptureBuffer source, Meter meter)
        {
            this.source = source;
            this.meter = meter;
            // With no context (no UI thread) the updates come on the thread pool.
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            timer = new Timer(Tick);
            Capacity = 1000;
            PreviewBuffer = new CaptureBuffer(true);
        }

        /// <summary>
        /// The run is waiting for a trigger, so there are no new samples to show.
        /// </summary>
        public bool WaitForTriggerMode_IsActive
        {
            get { return DAQ_State == DAQ_State.WaitingForTrigger || DAQ_State == DAQ_State.OverallProgress; }
        }

        /// <summary>
        /// The acquisition's last state and its progress in percent.
        /// </summary>
        public DAQ_State DAQ_State { get; private set; }

        public double Progress { get; private set; }

        public bool LPEM_Mode_IsSelected
        {
            get { return meter.LPEM_Mode_IsSelected; }
        }

        /// <summary>
        /// How many of CaptureBuffer.EnergyRecords the program has added to Statistics.
        /// </summary>
        public int EnergyRecordsProcessed { get; set; }

        public CaptureBuffer PreviewBuffer { get; private set; }

        public event Action<PreviewBufferController> PreviewUpdate;

        /// <summary>
        /// Number of preview samples.
        /// </summary>
        public uint Capacity { get; set; }

        /// <summary>
        /// Seconds between updates.
        /// </summary>
        public double Period
        {
            get { return period; }
            set
            {
                period = value;
                if (running)
                {
                    timer.Change(TimeSpan.FromSeconds(period), TimeSpan.FromSeconds(period));
                }
            }
        }

        /// <summary>
        /// Skips updates while the window is being moved or resized: for a period after the last
        /// call.
        /// </summary>
        public void Suspend()
        {
            suspendedUntil = DateTime.UtcNow.AddSeconds(period);
        }

        /// <summary>
        /// Empties the preview and restarts the energy record count.
        /// </summary>
        internal void Clear()
        {
            PreviewBuffer.CopyTail(source, 0);
            EnergyRecordsProcessed = 0;
        }

        /// <summary>
        /// Updates run from Begin to End. An update posted before End and run after it is
        /// dropped, so it cannot replace the whole buffer the program shows at End.
        /// </summary>
        internal void OnDAQ_StateChanged(DAQ_State state, double progress)
        {
            DAQ_State = state;
            Progress = progress;
            if (state == DAQ_State.Begin)
            {
                EnergyRecordsProcessed = 0;
                running = true;
                timer.Change(TimeSpan.FromSeconds(period), TimeSpan.FromSeconds(period));
            }
            else if (state == DAQ_State.End)
            {
                running = false;
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void Tick(object state)
        {
            if (!running || pending || DateTime.UtcNow < suspendedUntil)
            {
                return;
            }
            pending = true;
            context.Post(Update, null);
        }

        private void Update(object state)
        {
            pending = false;
            if (!running)
            {
                return;
            }
            PreviewBuffer.CopyTail(source, (int)Capacity);
            PreviewUpdate?.Invoke(this);
        }
    }
}
