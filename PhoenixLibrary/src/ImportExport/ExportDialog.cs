using System.IO;
using Microsoft.Win32;

namespace PhoenixLibrary.ImportExport
{
    /// <summary>
    /// The save dialog for buffer files; its filter chooses the format.
    /// </summary>
    public class ExportDialog
    {
        // The extension of each filter, in the order of Filter (FilterIndex counts from 1).
        private static readonly string[] Extensions = { ".csv", ".tsv", ".txt" };

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
        public int FilterIndex { get; set; }

        /// <summary>
        /// FileName with the extension of the chosen filter.
        /// </summary>
        public string TrueFileNameWithCorrectExtension
        {
            get
            {
                string extension = Extensions[FilterIndex >= 1 && FilterIndex <= Extensions.Length ? FilterIndex - 1 : 0];
                return Path.ChangeExtension(FileName, extension);
            }
        }

        public bool? ShowDialog()
        {
            var dialog = new SaveFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                FileName = FileName,
                Filter = "Comma-Separated Files (*.csv)|*.csv|Tab-Separated Files (*.tsv)|*.tsv|Tab-Separated Files (*.txt)|*.txt",
                FilterIndex = FilterIndex,
                DefaultExt = ImporterExporter.DefaultExtension,
                AddExtension = true,
                OverwritePrompt = true,
            };
            bool? result = dialog.ShowDialog();
            FileName = dialog.FileName;
            FilterIndex = dialog.FilterIndex;
            return result;
        }
    }
}
