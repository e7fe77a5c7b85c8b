using System;

namespace PhoenixLibrary.ImportExport
{
    public static class ImporterExporter
    {
        /// <summary>
        /// The extension file dialogs add for buffer files.
        /// </summary>
        public static string DefaultExtension
        {
            get { throw new NotImplementedException(); }
        }
    }
}
