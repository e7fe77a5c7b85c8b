using System;
using System.Collections;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// The ranges of the selected channel, as the meter lists them. An entry of 0 stands for auto
    /// range.
    /// </summary>
    public class RangeTable : IEnumerable<double>
    {
        public double Maximum
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerator<double> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
