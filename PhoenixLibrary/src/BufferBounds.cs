using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The selection of the trend cursors: a time span and a level span.
    /// </summary>
    public class BufferBounds
    {
        public DateTime First { get; set; }
        public DateTime Last { get; set; }
        public double Upper { get; set; }
        public double Lower { get; set; }

        /// <summary>
        /// False until the bounds span some time and some level.
        /// </summary>
        public bool IsInitialized
        {
            get { return Last > First && Upper > Lower; }
        }

        public void Set(DateTime first, DateTime last, double lower, double upper)
        {
            First = first;
            Last = last;
            Lower = lower;
            Upper = upper;
        }

        public void Set(BufferBounds other)
        {
            Set(other.First, other.Last, other.Lower, other.Upper);
        }

        public string Settings
        {
            get
            {
                return KeyValueSettings.Join(("First", First), ("Last", Last), ("Lower", Lower), ("Upper", Upper));
            }
            set
            {
                KeyValueSettings.Apply(value, v => Set(v.Get("First", First), v.Get("Last", Last), v.Get("Lower", Lower), v.Get("Upper", Upper)));
            }
        }
    }

    /// <summary>
    /// The tracker's position.
    /// </summary>
    public class BufferPosition
    {
        public DateTime X { get; set; }
        public double Y { get; set; }
    }
}
