using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PhoenixLibrary
{
    /// <summary>
    /// The ranges of the selected channel, as the meter lists them. An entry of 0 stands for auto
    /// range.
    /// </summary>
    public class RangeTable : IEnumerable<double>
    {
        private readonly double[] ranges;

        internal RangeTable(double[] ranges)
        {
            this.ranges = ranges;
        }

        /// <summary>
        /// The largest range; 0 for an empty table.
        /// </summary>
        public double Maximum
        {
            get { return ranges.Length == 0 ? 0 : ranges.Max(); }
        }

        public IEnumerator<double> GetEnumerator()
        {
            return ((IEnumerable<double>)ranges).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
