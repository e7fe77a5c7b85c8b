/*
 * Runs a non-modal settings dialog that edits the pulse analyzer's options and shows its latest
 * results. Every option object is reached through ServiceLocator.PhoenixMeter each time it is
 * read. Text boxes validate typed numbers, write accepted values into Options, then reload every
 * box from Options. Most edits end in OnOptionsChanged, which hands the options and a recalculate
 * flag to whoever listens. Property changes on Options go through MultipleEventFilter, which
 * raises a redraw-only notification, and each AnalysisComplete from the analyzer rebinds the
 * result grids.
 */
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using SharedLibrary;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixControlLibrary
{
    //-----------------------------------------------------------------------
    // PulseAnalysisSettingsWindow
    //-----------------------------------------------------------------------
    // The pulse analysis settings dialog is designed to be non-modal. This
    // means that the user can interact with the pulse window while the
    // dialog is visible. Since there are a lot of options that could effect
    // the scope window, a mechanism was added to be able to recompute and
    // redraw the pulse on demand, rather than having to close the dialog to
    // see the results.
    [API(APICategory.Phoenix)]
    public partial class PulseAnalysisSettingsWindow : Window, IPersistentWindow, ILocationAndSize, IPulseAnalysisSettingsService
    {
        /// <summary>
        /// Receives a Stimulus for each Options property change and calls back through Response.
        /// The handler then raises OptionsChanged with recalculate false.
        /// </summary>
        protected MultipleEventFilter MultipleEventFilter;

        /// <summary>
        /// Passed to the MultipleEventFilter constructor; the unit is whatever that class expects.
        /// </summary>
        public const int FilterInterval = 50;

        /// <summary>
        /// Each accessor below reads through ServiceLocator on every call and passes null down the
        /// chain if any link is missing. The constructor, however, dereferences Options and
        /// PulseAnalyzer without checks, so the whole chain must exist before the window is built.
        /// </summary>
        protected PhoenixMeter PhoenixMeter { get { return ServiceLocator.PhoenixMeter; } }
        protected Statistics Statistics { get { return PhoenixMeter?.Statistics; } }
        protected Computations Computations { get { return PhoenixMeter?.Computations; } }
        protected PulseAnalyzer PulseAnalyzer { get { return Computations?.PulseAnalyzer; } }
        protected PulseAnalysisOptions Options { get { return PulseAnalyzer?.Options; } }

        /// <summary>
        /// Created in the constructor from this window.
        /// </summary>
        public PersistentWindowViewModel PersistentWindowViewModel { get; protected set; }

        #region OptionsChanged
        //--------------------------------------------------------------------------------
        public event Action<PulseAnalysisOptions, bool> OptionsChanged;

        /// <summary>
        /// The recalculate flag is forwarded unchanged. Callers pass true when results must be
        /// recomputed and false when only the display needs to change. Nothing happens when no
        /// handler is attached.
        /// </summary>
        protected void OnOptionsChanged(bool recalculate)
        {
            if (OptionsChanged != null) OptionsChanged(Options, recalculate);
        }
        #endregion

        //--------------------------------------------------------------------------------
        public PulseAnalysisSettingsWindow()
        {
            // Named elements exist only after InitializeComponent, so it runs before anything
            // else.
            InitializeComponent();
            PersistentWindowViewModel = new PersistentWindowViewModel(this);
            // Options comes through the meter's analyzer, so ServiceLocator.PhoenixMeter must
            // already be set or this line throws.
            Options.AttachMainViewModel(ServiceLocator.MainViewModel);
            
            MultipleEventFilter = new MultipleEventFilter(FilterInterval);
            // The handlers here attach to the Options and PulseAnalyzer instances present at
            // construction. If the service locator later returns different objects, those objects
            // are not listened to.
            MultipleEventFilter.Response += MultipleEventFilter_Response;

            Options.PropertyChanged += Options_PropertyChanged;
            PulseAnalyzer.AnalysisComplete += PulseAnalyzer_AnalysisComplete;
        }

        //--------------------------------------------------------------------------------
        private void PulseAnalyzer_AnalysisComplete(PulseAnalyzer obj)
        {
            // Each finished analysis rebinds both grids to the analyzer's current result views.
            RefreshResults();
        }
        //--------------------------------------------------------------------------------
        private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Options changes are not forwarded one by one; each one is only reported to the
            // filter.
            MultipleEventFilter.Stimulus();
        }
        //--------------------------------------------------------------------------------
        private void MultipleEventFilter_Response()
        {
            // Trace is marked Conditional("TRACE"), so this call, including evaluation of Count,
            // is compiled only when that symbol is defined.
            Trace("Filtered: {0}", MultipleEventFilter.Count);
            OnOptionsChanged(false);
        }
        //--------------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window is made the owner on load rather than in the constructor.
            Owner = System.Windows.Application.Current.MainWindow;
            // A negative stored index, such as -1 for "none selected", falls back to the first
            // tab.
            SettingsTabControl.SelectedIndex = Options.SettingsTab_SelectedIndex >= 0 ? Options.SettingsTab_SelectedIndex : 0;
            RefreshSettings();
        }
        //--------------------------------------------------------------------------------
        private void SettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the chosen tab in Options, which is where Window_Loaded reads it back.
            Options.SettingsTab_SelectedIndex = SettingsTabControl.SelectedIndex;
        }
        //--------------------------------------------------------------------------------
        public void RefreshResults()
        {
            // Both views are taken from PulseAnalyzer.Results at call time. The grids are then
            // shown and the placeholder texts hidden, so after the first call the placeholders are
            // never shown again.
            OverviewGrid.ItemsSource = PulseAnalyzer.Results.OverviewDataView;
            ResultsGrid.ItemsSource = PulseAnalyzer.Results.ResultsDataView;
            OverviewGrid.Visibility = Visibility.Visible;
            ResultsGrid.Visibility = Visibility.Visible;
            OverviewMissingText.Visibility = Visibility.Hidden;
            ResultsMissingText.Visibility = Visibility.Hidden;
        }
        //--------------------------------------------------------------------------------
        public void RefreshSettings()
        {
            // Overload resolution picks LoadPercent and LoadLevel by each control's declared type.
            // ValidatingTextBox targets show the value as it is, while TextBlock targets of
            // LoadPercent show Options.CalculateRatio of it.
            LoadPercent(UpperPercent, Options.UpperPercent);
            LoadPercent(MiddlePercent, Options.MiddlePercent);
            LoadPercent(LowerPercent, Options.LowerPercent);
            LoadLevel(MaximumThreshold, Options.MaximumThreshold);
            LoadLevel(UpperThreshold, Options.UpperThreshold);
            LoadLevel(MiddleThreshold, Options.MiddleThreshold);
            LoadLevel(LowerThreshold, Options.LowerThreshold);
            LoadPercent(BaselinePercent, Options.EnergyBaseline);
            LoadLevel(BaselineThreshold, Options.EnergyBaseline);
            // These two direct Text assignments replace what the LoadLevel call just above each
            // one wrote, using FormatReal directly.
            BaselineThreshold.Text = ValueFormatter.FormatReal(Options.EnergyBaseline);
            LoadPercent(MinimumPercent, Options.MinimumThreshold);
            LoadLevel(MinimumThreshold, Options.MinimumThreshold);
            MinimumThreshold.Text = ValueFormatter.FormatReal(Options.MinimumThreshold);
            CustomBaselineTextbox.SetText(Options.EnergyBaselineCustomLevelText);
            // Runs last so the combo's selection is matched against the percents just loaded.
            UpdatePopularCombinationsCombo();
        }
        //--------------------------------------------------------------------------------
        public void LoadPercent(ValidatingTextBox box, double value)
        {
            // Formats the stored value with ValueFormatter.FormatPercentWithSuffix.
            box.SetText(FormatPercent(value));
        }
        //--------------------------------------------------------------------------------
        public void LoadLevel(ValidatingTextBox box, double value)
        {
            box.SetText(FormatLevel(value));
        }
        //--------------------------------------------------------------------------------
        public void LoadLevel(TextBlock box, double value)
        {
            box.Text = FormatLevel(value);
        }
        //--------------------------------------------------------------------------------
        public void LoadPercent(TextBlock box, double value)
        {
            // Unlike the ValidatingTextBox overload, this converts the level through
            // Options.CalculateRatio before formatting it.
            box.Text = FormatPercent(Options.CalculateRatio(value));
        }
        //--------------------------------------------------------------------------------
        public void Save()
        {
            // Saving consists only of asking Options to recompute its thresholds.
            Options.CalculateThresholds();
        }
        //--------------------------------------------------------------------------------
        private string RemovePercents(string text)
        {
            // Strips every "%" anywhere in the text, not only a trailing one.
            return text.Replace("%", "");
        }
        //--------------------------------------------------------------------------------
        private double ParsePercent(string text)
        {
            // Read as Percentage_Validate reads it, and stored as a ratio
            return ScaleFactor.Parse(RemovePercents(text)) / 100;
        }
        //--------------------------------------------------------------------------------
        private string FormatPercent(double value)
        {
            return ValueFormatter.FormatPercentWithSuffix(value);
        }
        //--------------------------------------------------------------------------------
        private double ParseLevel(string text)
        {
            // Level text goes through ScaleFactor, as percent text does once its "%" is removed.
            return ScaleFactor.Parse(text);
        }
        //--------------------------------------------------------------------------------
        private string FormatLevel(double value)
        {
            return ValueFormatter.FormatReal(value);
        }
        //--------------------------------------------------------------------------------
        public bool TryParseSigned(string text, out double value, ValidateEventArgs e)
        {
            // Writes its verdict into e, so the validating control sees the result without using
            // the return value. On success Diagnostic is left as it was.
            e.IsValid = ScaleFactor.TryParse(text, out value);
            if (!e.IsValid) e.Diagnostic = "malformed number";
            return e.IsValid;
        }
        //--------------------------------------------------------------------------------
        public bool TryParse(string text, out double value, ValidateEventArgs e)
        {
            // Adds a positivity rule on top of TryParseSigned. For example, "0" or "-3" parses,
            // then fails with "must be > 0", while "abc" fails earlier with "malformed number".
            if (TryParseSigned(text, out value, e))
                if (value <= 0)
                {
                    e.IsValid = false;
                    e.Diagnostic = "must be > 0";
                }
            return e.IsValid;
        }
        //--------------------------------------------------------------------------------
        private void Threshold_Validate(object sender, ValidateEventArgs e)
        {
            double value;

            // Threshold levels must parse and be strictly positive; the parsed value itself is
            // thrown away.
            TryParse(e.Text, out value, e);
        }
        //--------------------------------------------------------------------------------
        private void Percentage_Validate(object sender, ValidateEventArgs e)
        {
            double value;

            // "25%" becomes "25", which passes because 25 > 0. The check runs on the text before
            // division by 100.
            TryParse(RemovePercents(e.Text), out value, e);
        }
        //--------------------------------------------------------------------------------
        private void UpperPercent_Accept(object sender, AcceptEventArgs e)
        {
            // For example, "25%" is stored as 0.25. This assumes Percentage_Validate has already
            // approved the text, because ScaleFactor.Parse throws on malformed input.
            Options.UpperPercent = ParsePercent(e.Text);
            // Reloads every box so the accepted text is shown in its canonical format. No
            // OptionsChanged is raised here directly; listeners hear about it only if the Options
            // setter raises PropertyChanged.
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void MiddlePercent_Accept(object sender, AcceptEventArgs e)
        {
            // Same path as UpperPercent_Accept: the text becomes a ratio in Options, then every
            // box is reloaded.
            Options.MiddlePercent = ParsePercent(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void LowerPercent_Accept(object sender, AcceptEventArgs e)
        {
            // Same path as the other percent boxes, for the lower percentage.
            Options.LowerPercent = ParsePercent(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void MaximumThreshold_Accept(object sender, AcceptEventArgs e)
        {
            // Levels are stored as parsed, with no division. Validation has already required the
            // value to be greater than zero.
            Options.MaximumThreshold = ParseLevel(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void UpperThreshold_Accept(object sender, AcceptEventArgs e)
        {
            // Same path as MaximumThreshold_Accept, for the upper level.
            Options.UpperThreshold = ParseLevel(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void MiddleThreshold_Accept(object sender, AcceptEventArgs e)
        {
            // Same path as MaximumThreshold_Accept, for the middle level.
            Options.MiddleThreshold = ParseLevel(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void LowerThreshold_Accept(object sender, AcceptEventArgs e)
        {
            // Same path as MaximumThreshold_Accept, for the lower level.
            Options.LowerThreshold = ParseLevel(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        public void UpdateNumbers()
        {
            // Every Accept handler comes through here, so any change to this method changes what
            // all of them do after storing a value.
            RefreshSettings();
        }
        //--------------------------------------------------------------------------------
        public void UpdatePopularCombinationsCombo()
        {
            // ItemsSource is reassigned on each call so the list picks up entries added or removed
            // by the popular-option buttons.
            PopularCombinationsCombo.ItemsSource = Options.PopularOptions;
            // The selection comes from Options, so it follows the current percents rather than the
            // user's last pick.
            PopularCombinationsCombo.SelectedItem = Options.SelectedPopularOption();
        }
        //--------------------------------------------------------------------------------
        private void PopularCombinationsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Senders that are not a ComboBoxEditor are ignored.
            var combo = sender as ComboBoxEditor;

            if (combo != null)
            {
                // A null or non-PopularOption selection does nothing, and neither does the
                // CustomOption entry.
                var selected = combo.SelectedItem as PopularOption;

                if (selected != null)
                    if (selected != PopularOption.CustomOption) // presumes an instance of this class is a must for equality comparisons
                    {
                        // The chosen preset's values replace the percents, the boxes are reloaded,
                        // and a full recalculation is requested.
                        Options.SetPercents(selected.Value);
                        RefreshSettings();
                        OnOptionsChanged(true);
                    }
            }
        }
        //--------------------------------------------------------------------------------
        private void AddPopularButton_Click(object sender, RoutedEventArgs e)
        {
            // Options changes the list, then the combo is rebound and reselected to show the
            // result.
            Options.AddPopularOption_Execute();
            UpdatePopularCombinationsCombo();
        }
        //--------------------------------------------------------------------------------
        private void RemovePopularButton_Click(object sender, RoutedEventArgs e)
        {
            // Same rebinding as AddPopularButton_Click after an entry is removed.
            Options.RemovePopularOption_Execute();
            UpdatePopularCombinationsCombo();
        }
        //--------------------------------------------------------------------------------
        private void EnergyBaselineRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Each radio button's Tag must hold a SettingsOptions value. Any other non-null Tag
            // makes the cast throw InvalidCastException, and a null Tag throws
            // NullReferenceException.
            var button = sender as RadioButton;

            if (button != null)
            {
                Options.EnergyBaselineSettings = (SettingsOptions)button.Tag;
                OnOptionsChanged(true);
            }
        }
        //--------------------------------------------------------------------------------
        private void CustomBaselineTextbox_Validate(object sender, ValidateEventArgs e)
        {
            // Unlike the threshold boxes, this applies only TryParseSigned, so zero and negative
            // baseline levels are accepted.
            double value; TryParseSigned(e.Text, out value, e);
        }
        //--------------------------------------------------------------------------------
        private void CustomBaselineTextbox_Accept(object sender, AcceptEventArgs e)
        {
            // Stored as parsed, with no percent conversion, then all boxes are reloaded.
            Options.EnergyBaselineCustomLevel = ParseLevel(e.Text);
            UpdateNumbers();
        }
        //--------------------------------------------------------------------------------
        private void PulseAnalysisEnabled_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Recalculation is requested only when Options.PulseAnalysisEnabled is true at the
            // moment the click arrives; otherwise listeners are told to redraw only.
            OnOptionsChanged(Options.PulseAnalysisEnabled);
        }
        //--------------------------------------------------------------------------------
        private void ShowPulseAnalysisLevels_Click(object sender, RoutedEventArgs e)
        {
            // A display toggle, so listeners redraw without recomputing.
            OnOptionsChanged(false);
        }
        //--------------------------------------------------------------------------------
        private void ShowPulseAnalysisTimes_Click(object sender, RoutedEventArgs e)
        {
            // Same redraw-only notification as ShowPulseAnalysisLevels_Click.
            OnOptionsChanged(false);
        }
        //--------------------------------------------------------------------------------
        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // The boxes are reloaded from the defaults before listeners are told. Recalculation
            // follows only when analysis is enabled.
            Options.SetDefaults();
            RefreshSettings();
            OnOptionsChanged(Options.PulseAnalysisEnabled);
        }
        //--------------------------------------------------------------------------------
        private void RecomputeButton_Click(object sender, RoutedEventArgs e)
        {
            // Always asks for a full recalculation, even when no option has changed.
            OnOptionsChanged(true);
        }
        //--------------------------------------------------------------------------------
        private void SaveResultsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally over the current meter, so this handler does not return until the
            // report dialog closes.
            new PulseAnalysisWriteReportDialog(PhoenixMeter).ShowDialog();
        }

        #region Diagnostics
        //--------------------------------------------------------------------------------
        [Conditional("TRACE")]
        protected void Trace(string format, params object[] args)
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional("TRACE_VALIDATE_ACCEPT")]
        protected void TraceValidate(string format, params object[] args)
        {
        }
        //--------------------------------------------------------------------------------
        [Conditional("TRACE_VALIDATE_ACCEPT")]
        protected void TraceAccept(string format, params object[] args)
        {
        }
        #endregion
    }
}
