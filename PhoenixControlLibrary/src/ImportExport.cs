/*
 * Drives the file dialogs that move meter settings and capture-buffer data between the running
 * meter and disk. Settings import and export go through a settings serializer built over the
 * meter, the preview buffer controller and the error logger, and the trend and tuning panels'
 * scale-manager settings travel in the same file. Buffer import and export pass a chosen path to
 * PhoenixMeter and then refresh the dependent UI. The last filename and filter index are kept in
 * public fields so the next dialog reopens where the previous one left off. Most members reach
 * meter objects through PhoenixMeter, so PhoenixMeter and both panels must be set before those
 * members run.
 */
using Microsoft.Win32;
using PhoenixLibrary;
using PhoenixLibrary.ImportExport;
using SharedLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Exception = System.Exception;

namespace PhoenixControlLibrary
{
    public class ImportExport
    {
        /// <summary>
        /// These panels' scale managers are saved and restored with the meter settings; the trend
        /// panel also supplies the cursor selection state and the buffer filename refresh used by
        /// buffer export.
        /// </summary>
        protected TrendPanel TrendPanel;
        protected TuningPanel TuningPanel;

        /// <summary>
        /// Last path chosen in a settings import or export dialog; the next settings dialog starts
        /// from this file and its folder.
        /// </summary>
        public string PreviousImportExportSettingsFilename;

        /// <summary>
        /// Shared by buffer import and export, so either dialog opens on the file type and location
        /// used last in either direction.
        /// </summary>
        public int ImportExportFilterIndex;
        public string PreviousImportExportFilename;


        public void UpdateMeterControls()
        {
        }

        public void AttachCaptureBuffer()
        {
        }

        public void UpdateEnabledControls()
        {
        }

        /// <summary>
        /// The null-conditional access yields null instead of throwing when no WPF application
        /// object exists.
        /// </summary>
        protected Window MainWindow { get => System.Windows.Application.Current?.MainWindow;  }

        public PhoenixMeter PhoenixMeter { get; protected set; }
        /// <summary>
        /// Each of these shortcuts yields null while PhoenixMeter is null, rather than throwing at
        /// this point.
        /// </summary>
        protected Sensor SelectedSensor { get => PhoenixMeter?.SelectedSensor; }
        protected Meter Meter { get => PhoenixMeter?.Meter; }
        protected PreviewBufferController PreviewBufferController { get => PhoenixMeter?.PreviewBufferController; }
        protected ErrorLogger ErrorLogger { get => PhoenixMeter?.ErrorLogger; }

        #region withdrawn

        public void LoadSettingsFromFile(String filename)
        {
            // A fresh serializer is built for each call, so nothing from an earlier load or save
            // carries over.
            MeterSettingsSerializer MeterSettings = new MeterSettingsSerializer(Meter, PreviewBufferController, ErrorLogger);
            // A failed load is reported but not rethrown; the scale managers below are still given
            // whatever settings the serializer holds after the attempt.
            try
            {
                MeterSettings.Load(filename);
            }
            catch (Exception exception)
            {
                ErrorLogger.ReportError("Load Meter Settings Exception: {0}", exception.Message );
            }
            // This must come after Load, because the serializer holds the scale-manager settings
            // only once the file has been read.
            TrendPanel.ScaleManagerHorizontal.LoadSettings(MeterSettings.ScaleManagerHorizontal_Settings);
            TrendPanel.ScaleManagerVertical.LoadSettings(MeterSettings.ScaleManagerVertical_Settings);
            TuningPanel.ScaleManagerTuning.LoadSettings(MeterSettings.ScaleManagerTuning_Settings);
       }

        public void SaveSettingsToFile(String filename)
        {
            MeterSettingsSerializer MeterSettings = new MeterSettingsSerializer(Meter, PreviewBufferController, ErrorLogger);

            // Scale-manager state is copied into the serializer before Save so that it is written
            // to the same file as the meter settings.
            MeterSettings.ScaleManagerHorizontal_Settings = TrendPanel.ScaleManagerHorizontal.SaveSettings();
            MeterSettings.ScaleManagerVertical_Settings = TrendPanel.ScaleManagerVertical.SaveSettings();
            MeterSettings.ScaleManagerTuning_Settings = TuningPanel.ScaleManagerTuning.SaveSettings();

            // Write errors go to the error logger and are not rethrown, so callers such as
            // ExportSettings return normally whether or not the save succeeded.
            try
            {
                MeterSettings.Save(filename);
            }
            catch (Exception exception)
            {
                ErrorLogger.ReportError("Save Meter Settings Exception: {0}", exception.Message);
            }
        }
        private void SaveMeterSettings()
        {
            try
            {
                // The path is derived from the selected sensor; a null result skips the save.
                String filename = Pathnames.FindLoadFilename(SelectedSensor);
                if (filename != null)
                {
                    SaveSettingsToFile(filename);
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.ReportError("Error while saving  settings: {0}", exception.Message);
            }
        }

        private void InvokeSaveMeterSettings()
        {
            SaveMeterSettings();
        }

        private void LoadMeterSettings()
        {
            try
            {
                // This is the same lookup SaveMeterSettings uses, so the save and load routines
                // agree on the file for a given sensor.
                String filename = Pathnames.FindLoadFilename(SelectedSensor);
                if (filename != null)
                {
                    LoadSettingsFromFile(filename);
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.ReportError("Error while loading settings: {0}", exception.Message);
            }
        }
       
        #endregion withdrawn

        public void ExportSettings()
        {
            // With no earlier settings path, the dialog starts from a fixed default name.
            string fileName = PreviousImportExportSettingsFilename;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "LabMaxPro Settings";
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "LabMax-Pro PC Export System Settings",
                InitialDirectory = Path.GetDirectoryName(fileName),
                CheckPathExists = true,
                FileName = fileName,
                Filter = "PHOCON Files (*.phocon)|*.phocon",
                DefaultExt = ".phocon",
                AddExtension = true
            };
            // ShowDialog returns a nullable bool; comparing it with true treats both false and
            // null as a cancel.
            if (saveFileDialog.ShowDialog() == true)
            {
                // The path is remembered before saving, so it is kept even when the save reports
                // an error.
                PreviousImportExportSettingsFilename = saveFileDialog.FileName;
                SaveSettingsToFile(saveFileDialog.FileName);
            }
       }

        public void ImportSettings()
        {
            string fileName = PreviousImportExportSettingsFilename;
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = "LabMaxPro Settings";
            }

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "LabMax-Pro PC Import System Settings",
                InitialDirectory = Path.GetDirectoryName(fileName),
                CheckPathExists = true,
                FileName = fileName,
                Filter = "PHOCON Files (*.phocon)|*.phocon",
                DefaultExt = ".phocon",
                AddExtension = true
            };
            if (openFileDialog.ShowDialog() == true)
            {
                PreviousImportExportSettingsFilename = openFileDialog.FileName;
                LoadSettingsFromFile(openFileDialog.FileName);
                // The refresh runs only after loading, so the controls reflect the imported
                // settings.
                UpdateMeterControls();
            }
        }

        public void ExportStatistics(StatisticsPanel panel)
        {
            // Exporting statistics is delegated entirely to the given panel.
            panel.ExportReport();
        }

        private void ExportPulseAnalysisReportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new PulseAnalysisWriteReportDialog(PhoenixMeter).ShowDialog();
        }

        #region Import

        private void ImportBufferData()
        {
            int filterIndex = ImportExportFilterIndex;
            string fileName = PreviousImportExportFilename;
            // Unlike export, a remembered path whose file no longer exists also falls back to the
            // default, since this dialog requires an existing file.
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                fileName = Pathnames.ImportExportBufferDefault;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Import Capture Buffer from File",
                InitialDirectory = Path.GetDirectoryName(fileName),
                CheckPathExists = true,
                FileName = fileName,
                CheckFileExists = true,
                Multiselect = false,
                Filter = "Comma-Separated Files (*.csv)|*.csv|Tab-Separated Files (*.tsv)|*.tsv|Tab-Separated Files (*.txt)|*.txt|All Files (*.*)|*.*",
                FilterIndex = filterIndex,
                DefaultExt = ImporterExporter.DefaultExtension,
                AddExtension = true,
            };
            if (openFileDialog.ShowDialog() == true)
            {
                // The one-argument overload records the path itself. The filter index is stored
                // here after the import attempt, so it is saved whether the import succeeded or
                // failed.
                ImportBufferData(openFileDialog.FileName);
                PreviousImportExportFilename = openFileDialog.FileName;
                ImportExportFilterIndex = openFileDialog.FilterIndex;
            }
        }

        private void ImportBufferData(string filename)
        {
            // The path is recorded before importing, so ImportPreviousFilename retries this same
            // file even after a failed import.
            PreviousImportExportFilename = filename;
            // Disposing at the end of the using block ends the busy indication on every exit,
            // including the early return in the catch.
            using (new ShowBusyUntilIdle(MainWindow))
            { 
                try
                {
                    PhoenixMeter.Import(filename);
                }
                catch (Exception exception)
                {
                    ShowError(exception.Message, "Exception during file Import");
                    // Returning skips attaching the capture buffer and updating the enabled
                    // controls, so both steps run only after a successful import.
                    return; 
                }

                AttachCaptureBuffer();
                UpdateEnabledControls();
            }
        }

        private void ImportPreviousFilename()
        {
            ImportBufferData(PreviousImportExportFilename);
        }
        #endregion Import

        #region Export
        private void ExportBufferData()
        {
            bool selectionOnly = false;
            // The question is asked only while trend cursors are visible; otherwise the whole
            // buffer is exported. Yes sets selectionOnly to true, No leaves it false, and Cancel
            // returns before any file dialog opens.
            if (TrendPanel.CursorsVisible)
            {
                MessageBoxResult result = MessageBox.Show(
                                                "You have a selection active in the Trend panel. Do you wish to export all of the data in the capture buffer or just the data in the selected region?" +
                                                "\n\nClick Yes to export only the data in the selected region." +
                                                "\n\nClick No to export all the data in the buffer." +
                                                "\n\nClick Cancel to cancel the request. ",
                                                "Export Selection Only Or Entire Buffer?",
                                                MessageBoxButton.YesNoCancel,
                                                MessageBoxImage.Question
                                              );
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
                selectionOnly = result == MessageBoxResult.Yes;
            }

            int filterIndex = ImportExportFilterIndex;

            string fileName = PreviousImportExportFilename;
            // Only a blank path falls back to the default here; a remembered path whose file does
            // not exist is kept, because export writes the file.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = Pathnames.ImportExportBufferDefault;
            }

            ExportDialog saveFileDialog = new ExportDialog
            {
                Title = "Export Capture Buffer to File",
                InitialDirectory = Path.GetDirectoryName(fileName),
                FileName = fileName,
                FilterIndex = filterIndex,
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // The path and filter index are stored before the export runs, so they persist
                // even if it fails.
                PreviousImportExportFilename = saveFileDialog.FileName;
                ImportExportFilterIndex = saveFileDialog.FilterIndex;

                using (new ShowBusyUntilIdle(MainWindow))
                {
                    try
                    {
                        // The path passed is the dialog's TrueFileNameWithCorrectExtension, not
                        // the FileName stored above, so the two values can differ.
                        PhoenixMeter.Export(saveFileDialog.TrueFileNameWithCorrectExtension, selectionOnly);
                    }
                    catch (PhoenixLibrary.ImportExport.Exception ex)
                    {
                        // Library export exceptions are titled as errors and any other exception
                        // as an exception; both paths return before the trend panel refresh.
                        ShowError(ex.Message, "Error during file Export");
                        return;
                    }
                    catch (Exception exception)
                    {
                        ShowError(exception.Message, "Exception during file Export");
                        return;
                    }
                }
                // Reached only after a successful export, once the busy block has ended.
                TrendPanel.RefreshBufferFilename();
            }
        }

        protected void ShowError(string message, string title)
        {
            // Hand shows the stop/error icon in a modal box that has only an OK button.
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless EXPORT_BUFFER_TO_DESKTOP is
        /// defined. When enabled, it writes the buffer to a fresh unique filename and ignores any
        /// exception, so the caller never sees a failure.
        /// </summary>
        [Conditional("EXPORT_BUFFER_TO_DESKTOP")]
        static public void ExportBufferToDesktop( CaptureBuffer Buffer )
        {
            try
            {
                Exporter exporter = new Exporter(Pathnames.ExportBufferToDesktopUniqueFilename(), Buffer);
                exporter.Export(false);
            }
            catch ( System.Exception )
            {
            }
        }

        #endregion Export
    }
}
