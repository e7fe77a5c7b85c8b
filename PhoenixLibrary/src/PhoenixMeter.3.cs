using PhoenixLibrary.ImportExport;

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
            // The same buffer object stays, so Meter and the panels keep their reference to it.
            CaptureBuffer.Replace(ImporterExporter.Read(filename));
        }

        /// <summary>
        /// Writes the buffer, or only the cursor selection; throws ImportExport.Exception for
        /// export errors.
        /// </summary>
        public void Export(string filename, bool selectionOnly)
        {
            new Exporter(filename, CaptureBuffer).Export(selectionOnly);
        }
    }
}
