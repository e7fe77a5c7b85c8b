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

        public void Export(bool selectionOnly)
        {
            throw new NotImplementedException();
        }
    }
}
