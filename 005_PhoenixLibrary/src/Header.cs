using System;
using System.IO;

namespace PhoenixLibrary
{
    /// <summary>
    /// The header of a buffer and of its file: the selection and tracker saved with it.
    /// </summary>
    public class Header
    {
        /// <summary>
        /// A .csv name selects CSV; any other name selects TSV.
        /// </summary>
        public static bool IsCsvFilename(string filename)
        {
            return string.Equals(Path.GetExtension(filename), ".csv", StringComparison.OrdinalIgnoreCase);
        }

        public BufferBounds BufferBounds
        {
            get { throw new NotImplementedException(); }
        }

        public void SetBufferBounds(BufferBounds bounds)
        {
            throw new NotImplementedException();
        }

        public BufferPosition BufferPosition
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }
}
