/*
 * A modal dialog that edits a DataLogger's settings: destination file, sample count and interval,
 * time scale, collision remedy, reduction, file format and skipped-sample handling. The
 * constructor snapshots the logger's Settings string, and Window_Loaded copies the logger's values
 * into the controls. The destination, collision-remedy and enabled handlers write into the logger
 * immediately and revalidate. On closing, an OK result copies the remaining control values into
 * the logger, while any other close restores the snapshot so the live edits are undone.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PhoenixLibrary;
using PhoenixLibrary.ImportExport;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    [APIAttribute(APICategory.WPF)]
    public partial class DataLoggingWindow : Window, ILocationAndSize
    {
        protected DataLogger DataLogger { get; set; }
        /// <summary>
        /// Restored into DataLogger.Settings on any close without an OK result.
        /// </summary>
        protected string DataLoggerSavedSettings { get; set; }

        /// <summary>
        /// Null-safe wrapper: it reads false and ignores writes when no logger is attached.
        /// </summary>
        protected bool LoggingEnabled
        {
            get => DataLogger is not null && DataLogger.LoggingEnabled;
            set
            {
                if (DataLogger is not null)
                    DataLogger.LoggingEnabled = value;
            }
        }

        /// <summary>
        /// The combo's SelectedIndex is cast straight to TimeScale, so this order must match the
        /// enum's values.
        /// </summary>
        protected string[] TimeScaleNames = { "Micro-Seconds", "Milli-Seconds", "Seconds", "Minutes", "Hours",  "Days" };
        /// <summary>
        /// Indexed with enabled ? 1 : 0, so index 0 must be the disabled text.
        /// </summary>
        protected string[] DisabledEnabled = { "Disabled", "Enabled" };
        protected string[] ClickTo = { "Click to Enable", "Click to Disable" };
        
        /// <summary>
        /// dataLogger must be non-null because its Settings are read at once. The snapshot is taken
        /// before initialEnabled is applied, so a cancelled dialog returns to whatever Settings
        /// held before construction.
        /// </summary>
        [APIAttribute(APICategory.Core)]
        public DataLoggingWindow(DataLogger dataLogger, bool? initialEnabled = null
        ) : base()
        {
            InitializeComponent();

            DataLogger = dataLogger;
            DataLoggerSavedSettings = dataLogger.Settings;

            if (initialEnabled is not null)
                dataLogger.LoggingEnabled = (bool)initialEnabled;

            // WPF throws if ItemsSource is set while Items still holds entries, which is why Items
            // is cleared first.
            TimeScaleCombo.Items.Clear();
            TimeScaleCombo.ItemsSource = TimeScaleNames;

            ConflictResolutionCombo_Load(FileNameCollisionRemedyOptions.Options);

            // The diagnostic starts visible and empty, and Window_Loaded collapses it; later
            // Validate calls set its visibility.
            DiagnosticTextBlock.Visibility = Visibility.Visible;
            DiagnosticTextBlock.Text = "";
        }
        

        /// <summary>
        /// Copies the logger's values into the controls. SetDestination runs last, and its
        /// UpdateFileFormat call re-derives the format buttons from the destination's extension,
        /// overriding the FileFormat applied just before.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();

            DiagnosticTextBlock.Visibility = Visibility.Collapsed;
            SampleCountTextBox.Text = DataLogger.SampleCount.ToString();
            SampleIntervalTextBox.Text = DataLogger.SampleInterval.ToString();
            TimeScaleCombo.SelectedIndex = (int)DataLogger.TimeScale;

            ConflictResolutionComboSet(DataLogger.FileNameCollisionRemedy);
            SetReductionType(DataLogger.ReductionType);
            SetEnabled(DataLogger.LoggingEnabled);
            UpdateFileFormat(DataLogger.FileFormat);
            UpdateSkippedSampleAction(DataLogger.SkippedSampleAction);
            // NormalizeDestination validates DataLogger.Destination, which here equals its
            // argument.
            SetDestination(NormalizeDestination(DataLogger.Destination));
        }

        /// <summary>
        /// DialogResult is true only after OkButton_Click. Cancel, the title-bar close and Escape
        /// all take the restore branch.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult == true)
            {
                DataLogger.Destination = DestinationTextBox.Text;

                // Unparsable text leaves the previous SampleCount in place instead of failing. For
                // example, "abc" keeps the old value and "-5" fails uint parsing.
                if (uint.TryParse(SampleCountTextBox.Text, out uint sampleCount))
                    DataLogger.SampleCount = sampleCount;

                if (double.TryParse(SampleIntervalTextBox.Text, out double sampleInterval))
                    DataLogger.SampleInterval = sampleInterval;

                DataLogger.TimeScale = (TimeScale)TimeScaleCombo.SelectedIndex;

                // Assumes the order of FileNameCollisionRemedyOptions.Options matches
                // DestinationCollisionRemedy's values.
                DataLogger.FileNameCollisionRemedy = (DestinationCollisionRemedy)ConflictResolutionCombo.SelectedIndex;

                DataLogger.ReductionType = GetReductionType();
                DataLogger.FileFormat = GetFileFormat();
                DataLogger.SkippedSampleAction = GetSkippedSampleAction();
            }
            else
                DataLogger.Settings = DataLoggerSavedSettings;
        }

        /// <summary>
        /// Setting DialogResult requires a window opened with ShowDialog. Window_Closing then
        /// performs the full write-back.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DataLogger.FileNameCollisionRemedy = (DestinationCollisionRemedy)ConflictResolutionCombo.SelectedIndex;
            DataLogger.Destination = DestinationTextBox.Text;

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult unset, so Window_Closing restores the saved settings.
            Close();
        }

        private void LoggingEnabledButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is bool?, and the == true comparison treats the indeterminate null state
            // as off.
            SetEnabled(LoggingEnabledButton.IsChecked == true);
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        { 
            // Seeds the save dialog with the current destination's folder and full name. If the
            // user cancels, nothing changes.
            var directory = Path.GetDirectoryName(DataLogger.Destination);

            var dialog = new SaveFileDialog
            {
                DefaultExt = ImporterExporter.DefaultExtension,
                Filter = "Comma-Separated Files (*.csv)|*.csv|Tab-Separated Files (*.tsv)|*.tsv|Tab-Separated Files (*.txt)|*.txt|All Files (*.*)|*.*",
                InitialDirectory = directory,
                FileName = DataLogger.Destination,
                CheckPathExists = true,
                AddExtension = true,
                FilterIndex = 0,
                Title = this.Title
            };

            if (dialog.ShowDialog() == true)
                SetDestination(dialog.FileName);
        }

        private void DestinationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetDestination(DestinationTextBox.Text);
        }

        private void FormatRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than the CSV button is treated as TSV. The format radios change
            // only the destination's extension; GetFileFormat reads them back on an OK close.
            if (sender == CSVFormatRadioButton)
                SetDestination(StandardPathnames.ReplaceExtension(DataLogger.Destination, ".csv"));
            else
                SetDestination(StandardPathnames.ReplaceExtension(DataLogger.Destination, ".tsv"));
        }
        
        private void ConflictResolutionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns without effect when no logger is attached.
            if (DataLogger is null)
                return;

            DataLogger.FileNameCollisionRemedy = (DestinationCollisionRemedy)ConflictResolutionCombo.SelectedIndex;
            Validate();
        }
        
        /// <summary>
        /// Both this and UpdateDestination assign DataLogger.Destination, so the logger, the text
        /// box and the format radios stay in sync.
        /// </summary>
        protected void SetDestination(string destination)
        {
            DataLogger.Destination = destination;
            UpdateDestination(destination);
        }
        
        protected void UpdateDestination(string destination)
        {
            DestinationTextBox.Text = DataLogger.Destination = destination;
            // This overload ignores its argument and reads DataLogger.Destination, which was just
            // set to the same value.
            UpdateFileFormat(DataLogger.Destination);
            Validate();
        }

        /// <summary>
        /// Repairs an incomplete destination. A missing filename gives a timestamped .csv on the
        /// desktop, and a bare name such as "log.csv" is placed in the desktop folder. An existing
        /// file gets a unique name only when the remedy is Automatically. Any other result,
        /// including locked paths, returns the argument unchanged for Validate to report.
        /// </summary>
        protected string NormalizeDestination(string destination)
        {
            switch (DestinationPathname.Validate(DataLogger.Destination))
            {
                case DestinationCreationErrors.DestinationFilenameMissing:
                    return StandardPathnames.TimestampFilenameOnDesktop(".csv");
                case DestinationCreationErrors.DestinationFolderMissing:
                    return Path.Combine(StandardPathnames.DesktopFolder, DataLogger.Destination);
                case DestinationCreationErrors.DestinationFileExists:
                    if (DataLogger.FileNameCollisionRemedy == DestinationCollisionRemedy.Automatically)
                        return DestinationPathname.GenerateUniqueFilename(DataLogger.Destination);
                    break;
            }

            return destination;
        }

        /// <summary>
        /// Only four errors produce a message. Any other result, such as DestinationFileExists,
        /// maps to null and leaves OK enabled.
        /// </summary>
        protected void Validate()
        {
            var error = DestinationPathname.Validate(DataLogger.Destination);
            var diagnostic = error switch
            {
                DestinationCreationErrors.DestinationFilenameMissing => "Destination filename must be specified",
                DestinationCreationErrors.DestinationFolderMissing => "Destination folder must be specified",
                DestinationCreationErrors.DestinationFolderLockedOrReadOnly => "Destination folder is locked or read-only",
                DestinationCreationErrors.DestinationFileLockedOrReadOnly => "Destination file is locked or read-only",
                _ => null
            };

            ShowDiagnostic(diagnostic);
        }

        private void ShowDiagnostic(string diagnostic)
        {
            DiagnosticTextBlock.Text = diagnostic;
            // A null or whitespace message means valid: OK is enabled and the diagnostic is
            // hidden.
            var isOK = string.IsNullOrWhiteSpace(diagnostic);

            SetIsOK(isOK);

            DiagnosticTextBlock.Visibility = isOK ? Visibility.Collapsed : Visibility.Visible;
        }

        protected void SetIsOK(bool isOK)
        {
            OkButton.IsEnabled = isOK;
        }

        private void SetEnabled(bool enabled)
        {
            // Writes through to the logger at once; a cancelled dialog undoes this via the
            // Settings snapshot.
            LoggingEnabled = enabled;
            UpdateStatus(enabled);
        }

        protected void UpdateStatus(bool enabled)
        {
            StatusText.Text = DisabledEnabled[enabled ? 1 : 0];
            StatusDescription.Text = ClickTo[enabled ? 1 : 0];

            // Keeps the toggle in sync when the state is set from code rather than by a click.
            LoggingEnabledButton.IsChecked = enabled;
        }

        protected void SetReductionType(ReductionType reductionType)
        {
            // Values outside the three cases leave the radio buttons as they are.
            switch (reductionType)
            {
                case ReductionType.None: ReduceNoneRadioButton.IsChecked = true; break;
                case ReductionType.Time: ReduceTimeRadioButton.IsChecked = true; break;
                case ReductionType.Skip: ReduceSampleRadioButton.IsChecked = true; break;
            }
        }

        /// <summary>
        /// Checks Time before Skip and falls back to None when neither is checked.
        /// </summary>
        protected ReductionType GetReductionType() => 
            ReduceTimeRadioButton.IsChecked == true ? ReductionType.Time :
            ReduceSampleRadioButton.IsChecked == true ? ReductionType.Skip :
            ReductionType.None;

        protected void UpdateFileFormat(string filename)
        {
            UpdateFileFormat(Header.IsCsvFilename(DataLogger.Destination));
        }

        protected void UpdateFileFormat(FileFormat fileFormat)
        {
            UpdateFileFormat(fileFormat == FileFormat.Csv);
        }

        /// <summary>
        /// Setting both buttons keeps exactly one checked.
        /// </summary>
        protected void UpdateFileFormat(bool isCsvFormat)
        {
            CSVFormatRadioButton.IsChecked = isCsvFormat;
            TSVFormatRadioButton.IsChecked = !isCsvFormat;
        }

        /// <summary>
        /// Anything other than a checked TSV button maps to Csv.
        /// </summary>
        protected FileFormat GetFileFormat() => 
            TSVFormatRadioButton.IsChecked == true ? FileFormat.Tsv : FileFormat.Csv;

        protected void UpdateSkippedSampleAction(SkippedSampleAction skippedSampleAction)
        {
            // Values other than Discard and Average leave the buttons unchanged.
            switch (skippedSampleAction)
            {
                case SkippedSampleAction.Discard : DiscardSkippedRadioButton.IsChecked = true;  break;
                case SkippedSampleAction.Average : AverageSkippedRadioButton.IsChecked = true; break;
            }
        }

        protected SkippedSampleAction GetSkippedSampleAction() => 
            AverageSkippedRadioButton.IsChecked == true ? SkippedSampleAction.Average : SkippedSampleAction.Discard;

        private void ConflictResolutionComboSet(DestinationCollisionRemedy remedy)
        {
            // Detaching the handler stops this programmatic selection from writing back to the
            // logger and revalidating.
            ConflictResolutionCombo.SelectionChanged -= ConflictResolutionCombo_SelectionChanged;
            ConflictResolutionCombo.SelectedIndex = (int)remedy;
            ConflictResolutionCombo.SelectionChanged += ConflictResolutionCombo_SelectionChanged;
        }

        private void ConflictResolutionCombo_Load(object[] options)
        {
            ConflictResolutionCombo.SelectionChanged -= ConflictResolutionCombo_SelectionChanged;
            ConflictResolutionCombo.Items.Clear();            
            ConflictResolutionCombo.ItemsSource = options;
            // Defaults to the first option; Window_Loaded later selects the logger's remedy.
            ConflictResolutionCombo.SelectedIndex = 0;
            ConflictResolutionCombo.SelectionChanged += ConflictResolutionCombo_SelectionChanged;
        }
        
    }
}
