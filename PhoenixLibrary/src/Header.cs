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

        public Header()
        {
            BufferBounds = new BufferBounds();
            BufferPosition = new BufferPosition();
        }

        public BufferBounds BufferBounds { get; private set; }

        /// <summary>
        /// Copies the bounds, so later moves of the cursors do not change the saved selection.
        /// </summary>
        public void SetBufferBounds(BufferBounds bounds)
        {
            BufferBounds.Set(bounds);
        }

        public BufferPosition BufferPosition { get; set; }
    }
}
