using System;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// Statistics of the samples, and counts of the flagged ones.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// The latest sample; null until there is one.
        /// </summary>
        public double? Current
        {
            get { throw new NotImplementedException(); }
        }

        public double Filtered
        {
            get { throw new NotImplementedException(); }
        }

        public double Minimum
        {
            get { throw new NotImplementedException(); }
        }

        public double Mean
        {
            get { throw new NotImplementedException(); }
        }

        public double Maximum
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Samples with missing-sample or impossible flags.
        /// </summary>
        public int SevereErrors
        {
            get { throw new NotImplementedException(); }
        }

        public int MissingSamples
        {
            get { throw new NotImplementedException(); }
        }

        public int Impossible
        {
            get { throw new NotImplementedException(); }
        }

        public int OverTemp
        {
            get { throw new NotImplementedException(); }
        }

        public int OverRange
        {
            get { throw new NotImplementedException(); }
        }

        public int UnderRange
        {
            get { throw new NotImplementedException(); }
        }

        public void Add(DataRecordSingle record)
        {
            throw new NotImplementedException();
        }

        public void AddRange(IEnumerable<DataRecordSingle> records)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Rebuilds from the whole buffer.
        /// </summary>
        public void Load(CaptureBuffer buffer)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Why the program stopped an acquisition on its own.
    /// </summary>
    public enum FatalErrorCategory
    {
        MissingData,
        CorruptDataIntegrity,
    }
}
