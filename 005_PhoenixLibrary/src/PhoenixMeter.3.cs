using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Import and export of the capture buffer.
    /// </summary>
    public partial class PhoenixMeter
    {
        /// <summary>
        /// Replaces the capture buffer from a CSV or TSV file; throws on failure and keeps the old
        /// buffer.
        /// </summary>
        public void Import(string filename)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the buffer, or only the cursor selection; throws ImportExport.Exception for
        /// export errors.
        /// </summary>
        public void Export(string filename, bool selectionOnly)
        {
            throw new NotImplementedException();
        }
    }
}
