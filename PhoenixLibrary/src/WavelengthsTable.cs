using System;
using System.Collections.Generic;
using System.Linq;

namespace PhoenixLibrary
{
    /// <summary>
    /// The sensor's wavelengths (nm): its calibrated entries and those the user added. The meter
    /// keeps the table; Add and Remove change it there.
    /// </summary>
    public class WavelengthsTable
    {
        private readonly Meter meter;
        private readonly uint[] calibrated;
        private readonly uint minimum;
        private readonly uint maximum;
        private uint[] added;

        internal WavelengthsTable(Meter meter, uint[] calibrated, uint[] added, uint minimum, uint maximum)
        {
            this.meter = meter;
            this.calibrated = calibrated;
            this.added = added;
            this.minimum = minimum;
            this.maximum = maximum;
        }

        public IEnumerable<uint> Ordered
        {
            get { return calibrated.Concat(added).Distinct().OrderBy(wavelength => wavelength); }
        }

        /// <summary>
        /// True for an entry the user added, which may be removed.
        /// </summary>
        public bool IsAdded(uint wavelength)
        {
            return added.Contains(wavelength);
        }

        /// <summary>
        /// The entry nearest to the wavelength; the lower one of two as near.
        /// </summary>
        public uint FindClosest(uint wavelength)
        {
            return Ordered.OrderBy(entry => Math.Abs((long)entry - wavelength)).FirstOrDefault();
        }

        public bool Contains(uint wavelength)
        {
            return calibrated.Contains(wavelength) || added.Contains(wavelength);
        }

        /// <summary>
        /// True when the sensor is calibrated for the wavelength.
        /// </summary>
        public bool ValidRange(uint wavelength)
        {
            return wavelength >= minimum && wavelength <= maximum;
        }

        public void Add(uint wavelength)
        {
            added = meter.ChangeUserWavelengths(SCPI.WavelengthAdd, wavelength);
        }

        public void Remove(uint wavelength)
        {
            added = meter.ChangeUserWavelengths(SCPI.WavelengthDelete, wavelength);
        }
    }
}
