using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PhoenixLibrary
{
    /// <summary>
    /// The samples of one acquisition (or of an imported file), with their units and header.
    /// The acquisition thread appends (Add, AddEnergyRecord) while the UI thread reads (Count,
    /// First, Last, the indexers, enumeration), so every access to the records takes the lock.
    /// The records are kept in time order.
    /// </summary>
    public class CaptureBuffer : IEnumerable<DataRecordSingle>
    {
        private readonly object sync = new object();

        // A ring: the oldest record is at items[start]. Only a circular buffer wraps around.
        private DataRecordSingle[] items = new DataRecordSingle[1024];
        private int start;
        private int count;
        private int triggerCount;

        // 0 keeps every record; CaptureBufferCircular sets it.
        private uint capacity;

        public CaptureBuffer()
        {
            Header = new Header();
            EnergyRecords = new EnergyRecordList();
        }

        /// <summary>
        /// The preview controller's buffer is made with isPreview true.
        /// </summary>
        internal CaptureBuffer(bool isPreview)
            : this()
        {
            IsPreview = isPreview;
        }

        public EnergyRecordList EnergyRecords { get; private set; }

        /// <summary>
        /// Null when the buffer is empty.
        /// </summary>
        public DataRecordSingle First
        {
            get
            {
                lock (sync)
                {
                    return count == 0 ? null : At(0);
                }
            }
        }

        /// <summary>
        /// Null when the buffer is empty.
        /// </summary>
        public DataRecordSingle Last
        {
            get
            {
                lock (sync)
                {
                    return count == 0 ? null : At(count - 1);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (sync)
                {
                    return count;
                }
            }
        }

        /// <summary>
        /// Records were added since the buffer was cleared, imported or exported whole.
        /// </summary>
        public bool HasUnsavedData { get; internal set; }

        public bool BufferBounds_IsInitialized
        {
            get { return Header.BufferBounds.IsInitialized; }
        }

        public Header Header { get; private set; }

        /// <summary>
        /// Set by the acquisition from the sensor, or by an import from the file.
        /// </summary>
        public bool Sensor_IsPyro { get; internal set; }

        /// <summary>
        /// May be null.
        /// </summary>
        public Units Units { get; private set; }

        /// <summary>
        /// Records flagged Trigger_Or_Sample.
        /// </summary>
        public int TriggerCount
        {
            get
            {
                lock (sync)
                {
                    return triggerCount;
                }
            }
        }

        /// <summary>
        /// The file the buffer came from or was last exported to.
        /// </summary>
        public string Filename { get; internal set; }

        /// <summary>
        /// True for the preview buffer.
        /// </summary>
        public bool IsPreview { get; private set; }

        public DataRecordSingle this[uint index]
        {
            get
            {
                lock (sync)
                {
                    if (index >= count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(index));
                    }
                    return At((int)index);
                }
            }
        }

        /// <summary>
        /// The sample at or nearest to the time; null when the buffer is empty.
        /// </summary>
        public DataRecordSingle this[DateTime time]
        {
            get
            {
                lock (sync)
                {
                    return count == 0 ? null : At(IndexNearest(time));
                }
            }
        }

        public void SetUnits(Units units)
        {
            Units = units;
        }

        public void Clear()
        {
            lock (sync)
            {
                items = new DataRecordSingle[1024];
                start = count = triggerCount = 0;
            }
            EnergyRecords.Clear();
            Header = new Header();
            Filename = null;
            HasUnsavedData = false;
        }

        /// <summary>
        /// Appends a sample; the acquisition thread calls it while the UI reads.
        /// </summary>
        internal void Add(DataRecordSingle record)
        {
            lock (sync)
            {
                while (capacity > 0 && count >= capacity)
                {
                    DropOldest();
                }
                if (count == items.Length)
                {
                    Resize(capacity > 0 ? (int)Math.Min(capacity, 2L * items.Length) : 2 * items.Length);
                }
                items[(start + count) % items.Length] = record;
                count++;
                if ((record.Flags & MeasurementFlags.Trigger_Or_Sample) != 0)
                {
                    triggerCount++;
                }
            }
            HasUnsavedData = true;
        }

        /// <summary>
        /// Appends an LPEM energy record (the statistics take them one by one).
        /// </summary>
        internal void AddEnergyRecord(DataRecordSingle record)
        {
            EnergyRecords.Add(record);
            HasUnsavedData = true;
        }

        /// <summary>
        /// Replaces the records with the newest count records of source, and takes its units and
        /// sensor kind; the preview controller fills its buffer this way.
        /// </summary>
        internal void CopyTail(CaptureBuffer source, int count)
        {
            DataRecordSingle[] tail;
            lock (source.sync)
            {
                int n = Math.Min(count, source.count);
                tail = new DataRecordSingle[Math.Max(n, 1)];
                for (int i = 0; i < n; i++)
                {
                    tail[i] = source.At(source.count - n + i);
                }
                count = n;
            }
            int triggers = 0;
            for (int i = 0; i < count; i++)
            {
                if ((tail[i].Flags & MeasurementFlags.Trigger_Or_Sample) != 0)
                {
                    triggers++;
                }
            }
            lock (sync)
            {
                items = tail;
                start = 0;
                this.count = count;
                triggerCount = triggers;
            }
            Units = source.Units;
            Sensor_IsPyro = source.Sensor_IsPyro;
        }

        /// <summary>
        /// Takes the records, energy records, header, units and file name of other (an imported
        /// buffer), keeping this buffer's identity.
        /// </summary>
        internal void Replace(CaptureBuffer other)
        {
            lock (sync)
            {
                items = other.items;
                start = other.start;
                count = other.count;
                triggerCount = other.triggerCount;
            }
            EnergyRecords = other.EnergyRecords;
            Header = other.Header;
            Units = other.Units;
            Sensor_IsPyro = other.Sensor_IsPyro;
            Filename = other.Filename;
            HasUnsavedData = false;
        }

        internal void SetCapacityLimit(uint limit)
        {
            lock (sync)
            {
                capacity = limit;
                while (limit > 0 && count > limit)
                {
                    DropOldest();
                }
                Resize(Math.Max(count, limit > 0 ? (int)Math.Min(limit, 1024u) : 1024));
            }
        }

        public IEnumerable<DataRecordSingle> Slice(DateTime first, DateTime last)
        {
            int i;
            lock (sync)
            {
                i = LowerBound(first);
            }
            for (DataRecordSingle record; (record = TryGet(i)) != null && record.Timestamp <= last; i++)
            {
                yield return record;
            }
        }

        public IEnumerable<DataRecordSingle> Slice(BufferBounds bounds)
        {
            return Slice(bounds.First, bounds.Last);
        }

        /// <summary>
        /// The index of the trigger sample nearest to the time, or of the nearest sample when
        /// none is flagged as a trigger.
        /// </summary>
        public uint FindClosestTrigger(DateTime time)
        {
            lock (sync)
            {
                int best = -1;
                for (int i = 0; i < count; i++)
                {
                    DataRecordSingle record = At(i);
                    if ((record.Flags & MeasurementFlags.Trigger_Or_Sample) != 0
                        && (best < 0 || Distance(record, time) < Distance(At(best), time)))
                    {
                        best = i;
                    }
                }
                return (uint)(best >= 0 ? best : count == 0 ? 0 : IndexNearest(time));
            }
        }

        /// <summary>
        /// Enumerates the records there are when it reaches them, so it may run while the
        /// acquisition appends.
        /// </summary>
        public IEnumerator<DataRecordSingle> GetEnumerator()
        {
            for (int i = 0; TryGet(i) is DataRecordSingle record; i++)
            {
                yield return record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A description of the buffer for the trend panel.
        /// </summary>
        public override string ToString()
        {
            DataRecordSingle first = First, last = Last;
            int n = Count;
            if (n == 0)
            {
                return IsPreview ? "Preview: no samples" : "No samples";
            }
            // The times are the run's elapsed seconds, as on the trend's axis.
            return string.Format(CultureInfo.CurrentCulture, "{0}{1} samples, {2} to {3}", IsPreview ? "Preview: " : "", n,
                ValueFormatter.FormatWithSuffix(first.Timestamp, false, true), ValueFormatter.FormatWithSuffix(last.Timestamp, false, true));
        }

        private DataRecordSingle At(int i)
        {
            return items[(start + i) % items.Length];
        }

        private DataRecordSingle TryGet(int i)
        {
            lock (sync)
            {
                return i < count ? At(i) : null;
            }
        }

        private void DropOldest()
        {
            if ((items[start].Flags & MeasurementFlags.Trigger_Or_Sample) != 0)
            {
                triggerCount--;
            }
            items[start] = null;
            start = (start + 1) % items.Length;
            count--;
        }

        private void Resize(int length)
        {
            var resized = new DataRecordSingle[length];
            for (int i = 0; i < count; i++)
            {
                resized[i] = At(i);
            }
            items = resized;
            start = 0;
        }

        // The first index whose time is not before the time (count when there is none).
        private int LowerBound(DateTime time)
        {
            int lo = 0, hi = count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (At(mid).Timestamp < time)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }

        private int IndexNearest(DateTime time)
        {
            int i = Math.Min(LowerBound(time), count - 1);
            return (i > 0 && Distance(At(i - 1), time) <= Distance(At(i), time)) ? i - 1 : i;
        }

        private static long Distance(DataRecordSingle record, DateTime time)
        {
            return Math.Abs((record.Timestamp - time).Ticks);
        }
    }

    /// <summary>
    /// A capture buffer that keeps the newest Capacity samples.
    /// </summary>
    public class CaptureBufferCircular : CaptureBuffer
    {
        internal CaptureBufferCircular(uint capacity)
        {
            SetCapacity(capacity);
        }

        public void SetCapacity(uint capacity)
        {
            SetCapacityLimit(capacity);
        }
    }

    /// <summary>
    /// The energy records of an LPEM acquisition, appended by the acquisition thread while the UI
    /// reads them.
    /// </summary>
    public class EnergyRecordList
    {
        private readonly List<DataRecordSingle> records = new List<DataRecordSingle>();

        public int Count
        {
            get
            {
                lock (records)
                {
                    return records.Count;
                }
            }
        }

        public DataRecordSingle this[int index]
        {
            get
            {
                lock (records)
                {
                    return records[index];
                }
            }
        }

        /// <summary>
        /// The records there are now.
        /// </summary>
        public IEnumerable<DataRecordSingle> Data
        {
            get
            {
                lock (records)
                {
                    return records.ToArray();
                }
            }
        }

        internal void Add(DataRecordSingle record)
        {
            lock (records)
            {
                records.Add(record);
            }
        }

        internal void Clear()
        {
            lock (records)
            {
                records.Clear();
            }
        }
    }
}
