using System;

namespace PhoenixLibrary.ImportExport
{
    /// <summary>
    /// The save dialog for buffer files; its filter chooses the format.
    /// </summary>
    public class ExportDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
        public int FilterIndex { get; set; }

        /// <summary>
        /// FileName with the extension of the chosen filter.
        /// </summary>
        public string TrueFileNameWithCorrectExtension
        {
            get { throw new NotImplementedException(); }
        }

        public bool? ShowDialog()
        {
            throw new NotImplementedException();
        }
    }
}
