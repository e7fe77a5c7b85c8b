using System;
using System.Collections;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// The samples of one acquisition (or of an imported file), with their units and header.
    /// </summary>
    public class CaptureBuffer : IEnumerable<DataRecordSingle>
    {
        public EnergyRecordList EnergyRecords
        {
            get { throw new NotImplementedException(); }
        }

        public DataRecordSingle First
        {
            get { throw new NotImplementedException(); }
        }

        public DataRecordSingle Last
        {
            get { throw new NotImplementedException(); }
        }

        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public bool HasUnsavedData
        {
            get { throw new NotImplementedException(); }
        }

        public bool BufferBounds_IsInitialized
        {
            get { throw new NotImplementedException(); }
        }

        public Header Header
        {
            get { throw new NotImplementedException(); }
        }

        public bool Sensor_IsPyro
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// May be null.
        /// </summary>
        public Units Units
        {
            get { throw new NotImplementedException(); }
        }

        public int TriggerCount
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The file the buffer came from or was last exported to.
        /// </summary>
        public string Filename
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// True for the preview buffer.
        /// </summary>
        public bool IsPreview
        {
            get { throw new NotImplementedException(); }
        }

        public DataRecordSingle this[uint index]
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The sample at or nearest to the time.
        /// </summary>
        public DataRecordSingle this[DateTime time]
        {
            get { throw new NotImplementedException(); }
        }

        public void SetUnits(Units units)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<DataRecordSingle> Slice(DateTime first, DateTime last)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<DataRecordSingle> Slice(BufferBounds bounds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The index of the trigger sample nearest to the time.
        /// </summary>
        public uint FindClosestTrigger(DateTime time)
        {
            throw new NotImplementedException();
        }

        public IEnumerator<DataRecordSingle> GetEnumerator()
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A capture buffer that keeps the newest Capacity samples.
    /// </summary>
    public class CaptureBufferCircular : CaptureBuffer
    {
        public void SetCapacity(uint capacity)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The energy records of an LPEM acquisition.
    /// </summary>
    public class EnergyRecordList
    {
        public int Count
        {
            get { throw new NotImplementedException(); }
        }

        public DataRecordSingle this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<DataRecordSingle> Data
        {
            get { throw new NotImplementedException(); }
        }
    }
}
