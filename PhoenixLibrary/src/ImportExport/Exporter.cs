using System;

namespace PhoenixLibrary.ImportExport
{
    /// <summary>
    /// Writes a buffer to a CSV or TSV file.
    /// </summary>
    public class Exporter
    {
        public Exporter(string filename, CaptureBuffer buffer)
        {
            Filename = filename;
            Buffer = buffer;
        }

        public string Filename { get; private set; }
        public CaptureBuffer Buffer { get; private set; }

        /// <summary>
        /// The buffer then names the file; a whole buffer written out has nothing unsaved.
        /// </summary>
        public void Export(bool selectionOnly)
        {
            ImporterExporter.Write(Filename, Buffer, selectionOnly);
            Buffer.Filename = Filename;
            if (!selectionOnly)
            {
                Buffer.HasUnsavedData = false;
            }
        }
    }
}
