using System;
using System.Threading;

namespace SharedLibrary
{
    /// <summary>
    /// Smooths a series of samples with an exponential average, keeping the latest sample too.
    /// </summary>
    public class SimpleFilter
    {
        /// <summary>
        /// How far each sample moves the filtered value towards it.
        /// </summary>
        private const double Weight = 0.1;

        public double? Current { get; private set; }
        public double? Filtered { get; private set; }
        public bool HasValue { get { return Current.HasValue; } }

        public void Add(double value)
        {
            Current = value;
            // The first sample starts the average.
            Filtered = Filtered.HasValue ? Filtered + (value - Filtered) * Weight : value;
        }
    }

    /// <summary>
    /// Collapses a burst of Stimulus calls into one Response: the first call of a burst starts
    /// the interval, and Response follows once it ends, however many calls came within it.
    /// Response is raised through the SynchronizationContext of the thread that made the filter
    /// (the UI thread for a window), or on a pool thread if it had none.
    /// </summary>
    public class MultipleEventFilter
    {
        private readonly int interval;
        private readonly SynchronizationContext context;
        private readonly Timer timer;
        private readonly object gate = new object();
        private bool pending;
        private int stimuli;

        public event Action Response;

        /// <summary>
        /// The number of Stimulus calls that the latest Response stands for.
        /// </summary>
        public int Count { get; private set; }

        public MultipleEventFilter(int intervalMilliseconds)
        {
            interval = intervalMilliseconds;
            context = SynchronizationContext.Current;
            timer = new Timer(Elapsed);
        }

        public void Stimulus()
        {
            lock (gate)
            {
                if (!pending)
                {
                    pending = true;
                    stimuli = 0;
                    timer.Change(interval, Timeout.Infinite);
                }
                stimuli++;
            }
        }

        private void Elapsed(object state)
        {
            lock (gate)
            {
                pending = false;
                Count = stimuli;
            }
            if (context != null)
            {
                context.Post(_ => Response?.Invoke(), null);
            }
            else
            {
                Response?.Invoke();
            }
        }
    }
}
