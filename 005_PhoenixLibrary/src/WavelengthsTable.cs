using System;
using System.Collections.Generic;

namespace PhoenixLibrary
{
    /// <summary>
    /// The sensor's wavelengths (nm): its calibrated entries and those the user added.
    /// </summary>
    public class WavelengthsTable
    {
        public IEnumerable<uint> Ordered
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// True for an entry the user added, which may be removed.
        /// </summary>
        public bool IsAdded(uint wavelength)
        {
            throw new NotImplementedException();
        }

        public uint FindClosest(uint wavelength)
        {
            throw new NotImplementedException();
        }

        public bool Contains(uint wavelength)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// True when the sensor is calibrated for the wavelength.
        /// </summary>
        public bool ValidRange(uint wavelength)
        {
            throw new NotImplementedException();
        }

        public void Add(uint wavelength)
        {
            throw new NotImplementedException();
        }

        public void Remove(uint wavelength)
        {
            throw new NotImplementedException();
        }
    }
}
