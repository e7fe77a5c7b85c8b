/*
 * Runs the chart side of TrendPanel. It binds a capture buffer to the line series, keeps axis
 * titles and trigger-level captions in step with the meter, and turns context-menu, scaling and
 * zoom commands into chart changes. The meter, computations and pulse-analysis objects are read
 * from ServiceLocator on every access, so they are shared with the rest of the program rather than
 * held here. Attaching a buffer clears the chart first, then marks triggers, refreshes captions
 * and feeds the axis spans to the two scale managers. UpdateComputations is the common end point:
 * it turns the selection cursors into buffer bounds, shades the selection, redraws pulse markers
 * and updates the statistics panel.
 */
namespace PhoenixControlLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using PhoenixControlLibrary.Annotations;
    using PhoenixControlLibrary.Scaling;

    using PhoenixLibrary;
    using PhoenixLibrary.ViewModels;

    using SharedLibrary;

    using Telerik.Windows.Controls.ChartView;

    using ValueRange = Telerik.Charting.ValueRange<double>;

    public partial class TrendPanel : UserControl
    {
        #region Public properties
        /// <summary>
        /// Shared by the export and import dialogs, so a filter chosen in one preselects the same
        /// index in the other.
        /// </summary>
        public int ExportFilterIndex;                   // Remember the last file type used.
        public string PreviousExportFilename;           // Remember the last filename used.
        /// <summary>
        /// Set by ImportBufferData before the import is tried, so ImportPreviousFilename retries
        /// this name even if the last import threw.
        /// </summary>
        public string PreviousImportFilename;           // Remember the last filename used.
        /// <summary>
        /// Keeps the last string given to the ScaleManagerSettings setter. The getter does not read
        /// it; it rebuilds the text from the two managers.
        /// </summary>
        private string scaleManagerSettings;
        #endregion

        protected MainViewModel ViewModel
        {
            get { return ServiceLocator.MainViewModel; }
        }
        public PulseAnalysisOptions PulseAnalysisOptions
        {
            get { return ServiceLocator.PulseAnalysisOptions; }
        }
        public PhoenixMeter PhoenixMeter
        {
            get { return ServiceLocator.PhoenixMeter; }
        }
        private Meter Meter
        {
            get { return PhoenixMeter.Meter; }
        }
        protected Computations Computations
        {
            get { return ServiceLocator.Computations; }
        }
        /// <summary>
        /// Null until computations exist. UpdateComputations returns early in that case before
        /// touching the bounds.
        /// </summary>
        protected BufferBounds BufferBounds
        {
            get
            {
                if (Computations == null)
                {
                    return null;
                }
                return Computations.BufferBounds;
            }
        }
        protected PulseAnalyzer PulseAnalyzer
        {
            get
            {
                if (Computations == null)
                {
                    return null;
                }
                return Computations.PulseAnalyzer;
            }
        }
        public PulseAnalysisResults PulseAnalysisResults
        {
            get
            {
                if (Computations == null)
                {
                    return null;
                }
                return Computations.PulseAnalysisResults;
            }
        }
        public IPulseAnalysisSettingsService PulseAnalysisSettingsService
        {
            get { return ServiceLocator.PulseAnalysisSettingsService; }
        }
        /// <summary>
        /// OfType is deferred, so every enumeration filters the chart's live annotation collection.
        /// Cursors taken off the chart are therefore not hit-tested.
        /// </summary>
        protected IEnumerable<CursorAnnotation> CursorAnnotations
        {
            get
            {
                return Chart.Annotations.OfType<CursorAnnotation>();
            }
        }
        #region Capture buffer
        /// <summary>
        /// Set only by the two attach methods and may be null. Many members check it before use.
        /// </summary>
        public CaptureBuffer CaptureBuffer { get; protected set; }

        /// <summary>
        /// Indicates whether Pyro Mode is enabled or disabled. This governs important aspects of the Trend display.
        /// </summary>
        public bool PyroMode { get; protected set; }                        
        #endregion

        #region Measurement units
        /// <summary>
        /// RefreshCaptions overwrites this from the attached buffer, so a value set through
        /// SetUnits lasts only until the next caption refresh.
        /// </summary>
        public Units Units { get; protected set; }
        public void SetUnits(Units units)
        {
            Units = units;
        }
        /// <summary>
        /// Maximum trend amplitude is 100 mW.
        /// </summary>
        public double MaximumRange { get; protected set; }

        /// <summary>
        /// Current range selection.
        /// </summary>
        public double Range { get; protected set; }
        /// <summary>
        /// A zero Range falls back to MaximumRange. Once TrendPanel_Loaded has set MaximumRange to
        /// 0.1, Range 0 gives 0.1, while Range 0.02 gives 0.02.
        /// </summary>
        public double RangeMax
        {
            get
            {
                if (Range != 0)
                {
                    return Range;
                }
                return MaximumRange;
            }
        }
        #endregion

        #region Scatter axes range control
        public ScaleManagerVertical ScaleManagerVertical { get; set; }
        public ScaleManagerHorizontal ScaleManagerHorizontal { get; set; }
        /// <summary>
        /// Text form of both scale managers' settings. SaveSettings and LoadSettings take the
        /// vertical and horizontal managers together, so the managers built in the constructor must
        /// exist before this is read or written.
        /// </summary>
        public String ScaleManagerSettings
        {
            get
            {
                return ScaleManagerVertical.SaveSettings(ScaleManagerVertical, ScaleManagerHorizontal);
            }

            set
            {
                scaleManagerSettings = value;
                ScaleManagerVertical.LoadSettings(value, ScaleManagerVertical, ScaleManagerHorizontal);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The option panels start collapsed. Each scale manager wraps a minimum and maximum combo
        /// box and calls back into UpdateVerticalControls or UpdateHorizontalControls to push its
        /// selection to the axis. The grid line annotation is bound to the same two axes as the
        /// series.
        /// </summary>
        public TrendPanel()
        {
            InitializeComponent();

            OptionsPanel.Visibility = Visibility.Collapsed;

            TrackerOptionsPanel.Visibility = Visibility.Collapsed;
            ScaleManagerVertical = new ScaleManagerVertical(VerticalMinimumCombo, VerticalMaximumCombo, UpdateVerticalControls);
            ScaleManagerHorizontal = new ScaleManagerHorizontal(HorizontalMinimumCombo, HorizontalMaximumCombo, UpdateHorizontalControls);
            GridLineAnnotation.HorizontalAxis = HorizontalAxis;
            GridLineAnnotation.VerticalAxis = VerticalAxis;
        }

        /// <summary>
        /// Stays true until both services exist, so the subscriptions below are retried on a later
        /// load. It then keeps repeated Loaded events from subscribing the handlers twice.
        /// </summary>
        private bool FirstTime = true;
        /// <summary>
        /// The user's chosen zoom mode. DisableZoomMode and EnableZoomMode suspend and restore it
        /// during cursor drags and marker redraws without losing the choice.
        /// </summary>
        private ChartPanZoomMode SelectedZoomMode = ChartPanZoomMode.Horizontal;
        
        /// <summary>
        /// The handlers called with null arguments reuse the menu logic to apply the view model's
        /// stored check states. CreateCursorAnnotations must come before the cursor and marker
        /// updates because they use the objects it builds; on later loads it returns at once.
        /// </summary>
        private void TrendPanel_Loaded(Object sender, RoutedEventArgs e)
        {
            if (FirstTime && PulseAnalysisOptions != null && PulseAnalysisSettingsService != null)
            {
                FirstTime = false;
                PulseAnalysisOptions.UpdateComputations += UpdateComputations;
                PulseAnalysisSettingsService.OptionsChanged += PulseAnalysisSettingsWindow_PulseAnalysisOptionsChanged;
            }
            UpdateRange();
            MaximumRange = 0.1f;
            CreateCursorAnnotations();
            EnergyBaseline_MenuItem_Click(null, null);
            ShowTriggerMarkers_Click(null, null);
            HidePulseAnalysis();
            SnapToTriggers_MenuItem_Click(null, null);
            UpdateTrackerCursors();
            UpdateSelectionCursors();
            UpateTriggerLevel();
        }

        private void TrendPanel_Unloaded(Object sender, RoutedEventArgs e)
        {

        }          
        #endregion

        #region Event handlers
        /// <summary>
        /// Public handlers for meter property changes. Three of them only refresh the trigger
        /// caption, and Range_Changed also re-reads the selected range.
        /// </summary>
        public void Meter_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            UpateTriggerLevel();
        }

        public void Range_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            UpdateRange();
        }

        public void OperatingMode_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            UpateTriggerLevel();
        }

        public void TriggerSettings_Changed(object sender, PhoenixPropertyChangedEventArgs e)
        {
            UpateTriggerLevel();
        }

        /// <summary>
        /// Copies the meter's selected range into Range, which RangeMax reads, then refreshes the
        /// trigger caption.
        /// </summary>
        private void UpdateRange()
        {
            Range = Meter.SelectedRange;
            UpateTriggerLevel();
        }

        /// <summary>
        /// Null in LPEM mode or without a meter. MaybeMarkTriggerLevel then draws no level line.
        /// </summary>
        public double? TriggerLevel
        {
            get
            {
                if (Meter != null && !Meter.LPEM_Mode_IsSelected)
                {
                    return Meter.TriggerLevel;
                }
                return null;
            }
        } 

        /// <summary>
        /// In LPEM mode the stored level is looked up as an option and shown by its name. Otherwise
        /// the numeric level is formatted in joules for a pyro sensor and in watts for any other
        /// sensor.
        /// </summary>
        public string TriggerLevel_AsString
        {
            get
            {
                if (Meter != null)
                {
                    if (Meter.LPEM_Mode_IsSelected)
                    {
                        return LPEM_TriggerLevelOption.GetOption(Meter.TriggerLevel_LPEM).Name;
                    }
                    return ValueFormatter.FormatWithSuffix(Meter.TriggerLevel, Meter.Sensor_IsPyro ? Units.Joules : Units.Watts);
                }
                return null;
            }
        }

        /// <summary>
        /// When the caption is null only the text changes to [None]. The visibility of the label
        /// and text block is left as it was.
        /// </summary>
        public void UpateTriggerLevel()
        {
            if (TriggerLevel_AsString != null)
            {
                TriggerLevelTextBlock.Text = TriggerLevel_AsString;
                TriggerLevelTextBlock.Visibility = Visibility.Visible;
                TriggerLevelLabel.Visibility = Visibility.Visible;
            }
            else
            {
                TriggerLevelTextBlock.Text = "[None]";
            }
        }

        #region Trend Chart interaction handlers
        private void Chart_ZoomChanged(Object sender, ChartZoomChangedEventArgs e)
        {
            // Do nothing.
        }

        private void Chart_PanOffsetChanged(Object sender, ChartPanOffsetChangedEventArgs e)
        {
            // Do nothing.
        }
        #endregion

        #region Context menu actions
        /// <summary>
        /// Reapplies the view model's stored flag rather than reading the menu item, which lets
        /// TrendPanel_Loaded call it with null arguments as an initializer.
        /// </summary>
        private void ShowTriggerMarkers_Click(Object sender, RoutedEventArgs e)
        {
            ShowTriggerMarkers(ViewModel.ShowTriggerMarkers_IsChecked);
        }

        /// <summary>
        /// Turning markers off removes every annotation assignable to ITriggerMarker. Turning them
        /// on adds markers without clearing first; MarkTriggers is the path that clears before
        /// drawing.
        /// </summary>
        public void ShowTriggerMarkers(bool isChecked)
        {
            ViewModel.ShowTriggerMarkers_IsChecked = isChecked;
            if (isChecked)
            {
                DisplayTriggers();
            }
            else
            {
                AnnotationsRemoveTriggerMarkers();
            }
        }
        private void ShowTrackerCursors_Click(Object sender, RoutedEventArgs e)
        {
            UpdateTrackerCursors();
        }
        private void ShowCursors_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            UpdateSelectionCursors();
        }
        private void SnapToTriggers_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SnapToTriggers(ViewModel.SnapToTriggers_IsChecked);
        }
        /// <summary>
        /// Cursors move only when selection cursors are active. Otherwise the flag is just stored,
        /// and ShowSelectionCursors and MoveCursor apply it later.
        /// </summary>
        public void SnapToTriggers(bool isChecked)
        {
            ViewModel.SnapToTriggers_IsChecked = isChecked;
            if (isChecked && ViewModel.SelectionCursors_AreActive)
            {
                MoveCursorsToTriggers();
            }
        }

        private void EnergyBaseline_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            UpdateComputations();
        }
        /// <summary>
        /// UpdateComputations reads the bottom cursor back into the buffer bounds and into the
        /// energy baseline lower cursor level, but only while cursors are visible.
        /// </summary>
        private void ZeroLowerCursor_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            BottomCursor.Value = 0.0;
            UpdateComputations();
        }

        private void ExportData_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            OnExportBufferData();
        }

        /// <summary>
        /// Raised by the export menu item. With no subscriber the menu item does nothing.
        /// </summary>
        public event ExportBufferData ExportBufferData;
        public void OnExportBufferData()
        {
            if (ExportBufferData != null)
            {
                ExportBufferData();
            }
        }

        /// <summary>
        /// Order matters. Cursors are placed from the visible axes first, then the tracker is
        /// centred, and only then are statistics recomputed from the new bounds.
        /// </summary>
        private void RepositionCursors_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            RePositionCursors();
            CenterTrackingCursor();
            UpdateComputations();
        }

        private void SelectEntireBuffer_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SelectEntireBuffer();
        }

        private void SaveTrendImage_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SaveTrendImageToFile("Trend");
        }

        public void SaveTrendImageToFile(String filename)
        {
            ScreenShot.SaveScreenShotDialog(TrendGrid, filename);
        }
        #endregion

        #region Scaling
        private void ScalingExpander_Expanded(Object sender, RoutedEventArgs e)
        {
            ShowScalingPanel();
        }
        private void ScalingExpander_Collapsed(Object sender, RoutedEventArgs e)
        {
            HideScalingPanel();
        }

        private void TinyCloseButton_Click(Object sender, RoutedEventArgs e)
        {
            // Setting IsExpanded to false raises the expander's Collapsed event, which hides the
            // options panel through HideScalingPanel.
            TrendScalingExpander.IsExpanded = false;
        }

        /// <summary>
        /// Reloads the scale managers from the axes before the options panel appears, so the combos
        /// start from what is currently drawn.
        /// </summary>
        private void ShowScalingPanel()
        {
            TrendScalingExpander.IsExpanded = true;
            ScalingRefresh();
            if (OptionsPanel != null)
            {
                OptionsPanel.Visibility = Visibility.Visible;
            }
        }

        private void HideScalingPanel()
        {
            if (OptionsPanel != null)
            {
                OptionsPanel.Visibility = Visibility.Collapsed;
            }
            TrendScalingExpander.IsExpanded = false;
        }

        private void ScalingResetButton_Click(Object sender, RoutedEventArgs e)
        {
            ScalingReset();
        }

        /// <summary>
        /// Resets both managers, then reloads the axes' actual spans into them.
        /// </summary>
        private void ScalingReset()
        {
            ScaleManagerVertical.Reset();
            ScaleManagerHorizontal.Reset();
            ScalingRefresh();
        }

        /// <summary>
        /// Reports the span each axis currently covers, which can differ from the Minimum and
        /// Maximum limits that were set on it.
        /// </summary>
        private void ScalingRefresh()
        {
            ScaleManagerVertical.SetActual(VerticalAxis.ActualRange.Minimum, VerticalAxis.ActualRange.Maximum);
            ScaleManagerHorizontal.SetActual(HorizontalAxis.ActualRange.Minimum, HorizontalAxis.ActualRange.Maximum);
        }

        /// <summary>
        /// Callback from ScaleManagerVertical; any other sender is ignored. The manager's selected
        /// limits become the axis limits directly.
        /// </summary>
        private void UpdateVerticalControls(Object sender)
        {
            ScaleManagerVertical svm = sender as ScaleManagerVertical;
            if (svm != null)
            {
                // Refresh the chart and update it's scale.
                VerticalAxis.Maximum = svm.SelectedMaximum;
                VerticalAxis.Minimum = svm.SelectedMinimum;
            }
        }

        private void UpdateHorizontalControls(Object sender)
        {
            ScaleManagerHorizontal shm = sender as ScaleManagerHorizontal;
            if (shm != null)
            {
                // Refresh the chart and update it's scale.
                HorizontalAxis.Maximum = shm.SelectedMaximum;
                HorizontalAxis.Minimum = shm.SelectedMinimum;
            }
        }
        #endregion

        #region Pan/Zoom Mode
        private void SetZoomMode(ChartPanZoomMode mode)
        {
            ZoomPanBehavior.ZoomMode = mode;
        }
        private void DisableZoomMode()
        {
            SetZoomMode(ChartPanZoomMode.None);
        }
        private void EnableZoomMode()
        {
            SetZoomMode(SelectedZoomMode);
        }

        private void SelectZoomMode(ChartPanZoomMode mode)
        {
            SelectedZoomMode = mode;
            SetZoomMode(SelectedZoomMode);
        }

        private void ZoomNone_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SelectZoomMode(ChartPanZoomMode.None);
        }

        private void ZoomHorizontal_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SelectZoomMode(ChartPanZoomMode.Horizontal);
        }

        private void ZoomVertical_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SelectZoomMode(ChartPanZoomMode.Vertical);
        }

        private void ZoomBoth_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            SelectZoomMode(ChartPanZoomMode.Both);
        }

        private void ZoomAll_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            ResetZoom();
        }

        /// <summary>
        /// A zoom of 1 by 1 shows the full extent of both axes.
        /// </summary>
        public void ResetZoom()
        {
            Chart.Zoom = new Size(1, 1);
        }
        #endregion

        #region Library routines
        /// <summary>
        /// Only the left and right cursors move, to the first and last records; the top and bottom
        /// cursors keep their values. The moves must come before UpdateComputations, which reads
        /// the cursor values into the bounds.
        /// </summary>
        private void SelectEntireBuffer()
        {
            if (CaptureBuffer == null)
            {
                return;
            }
            DataRecordSingle first = CaptureBuffer.First;
            DataRecordSingle last = CaptureBuffer.Last;
            LeftCursor.Move(first.Timestamp, first.Measurement);
            RightCursor.Move(last.Timestamp, last.Measurement);
            UpdateComputations();
        }

        /// <summary>
        /// Empties every overlay and detaches the series, but CaptureBuffer itself is left as is.
        /// While hiding the cursors, UpdateComputations may still run on the old buffer.
        /// </summary>
        public void ClearDatasource()
        {
            LineSeries.ItemsSource = null;
            UpdatePyroMode(null);
            ClearAllAnnotations();
            ClearAreaSeries();
            HideSelectionCursors();
            DisableTrackerCursors();
            HidePulseAnalysis();
            ResetZoom();
            this.TriggerTruncation_TextBlock.Text = "";
        }

        /// <summary>
        /// A null buffer only clears the chart and turns pyro mode off. Bounds stored in the buffer
        /// header are copied into the shared BufferBounds before the cursors are shown, so
        /// InitializeCursors restores that selection instead of placing a default one.
        /// </summary>
        public void AttachCaptureBuffer(CaptureBuffer captureBuffer)
        {
            ClearDatasource();
            CaptureBuffer = captureBuffer;
            LineSeries.ItemsSource = CaptureBuffer;
            UpdatePyroMode(captureBuffer);
            if (captureBuffer == null)
            {
                return;
            }
            if (CaptureBuffer.BufferBounds_IsInitialized)
            {
                BufferBounds.Set(CaptureBuffer.Header.BufferBounds);
            }
            // show the selection cursors after the chart has loaded.
            Task.Factory.StartNew(() =>
                {
                    // The one-second wait runs on a worker thread.
                    // FromCurrentSynchronizationContext makes the continuation run on the calling
                    // UI thread, which it needs in order to touch annotations. The calls after
                    // this block run at once, without waiting.
                    Thread.Sleep(1000);
                }).ContinueWith(t =>
                {
                    UpdateSelectionCursors();
                }, TaskScheduler.FromCurrentSynchronizationContext());

            MarkTriggers();
            RefreshCaptions();
            ScalingRefresh();
        }

        /// <summary>
        /// Unlike AttachCaptureBuffer, it does not update pyro mode, reset zoom or re-show cursors.
        /// MarkTriggers clears every annotation, including any selection or tracker cursors, before
        /// redrawing triggers.
        /// </summary>
        public void AttachPreviewBuffer(CaptureBuffer previewBuffer)
        {
            LineSeries.ItemsSource = null;
            CaptureBuffer = previewBuffer;         
            if (previewBuffer == null)
            {
                return;
            }            
            LineSeries.ItemsSource = CaptureBuffer;
            ClearAreaSeries();
            MarkTriggers();
            RefreshCaptions();
        }

        /// <summary>
        /// Pyro buffers are plotted against pulse ID rather than elapsed time, so trigger markers
        /// and snapping are unchecked and the marker option is disabled. Leaving pyro mode
        /// re-enables the option but leaves both check states as they are.
        /// </summary>
        protected void UpdatePyroMode(CaptureBuffer buffer)
        {
            PyroMode = buffer != null && buffer.Sensor_IsPyro;
            SecondsConverter.PyroMode = PyroMode;
            if (PyroMode)
            {
                HorizontalAxis.Title = "Pulse ID";
                Scaling_HorizontalLabel.Text = "Pulse ID (Horizontal)";
                ViewModel.SnapToTriggers_IsChecked = false;
                ViewModel.ShowTriggerMarkers_IsChecked = false;
                ViewModel.ShowTriggerMarkers_IsEnabled = false;
            }
            else
            {
                HorizontalAxis.Title = "Elapsed Seconds";
                Scaling_HorizontalLabel.Text = "Time (Horizontal)";
                ViewModel.ShowTriggerMarkers_IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads TriggerLimit and TriggersShown as left by the last DisplayTriggers, so it must run
        /// after that. For example, with a limit of 20 and a buffer of 35 triggers, the note
        /// reports 20 shown; with 12 triggers the note is blank.
        /// </summary>
        protected void UpdateTriggerWarning(int triggerCount)
        {
            string message = "";
            if (ViewModel.ShowTriggerMarkers_IsChecked)
            {
                if (triggerCount >= TriggerLimit)
                {                                   
                    message = (String.Format("Only first {0} trigger events charted", TriggersShown));
                }
            }
            TriggerTruncation_TextBlock.Text = message;
        }

        /// <summary>
        /// Also takes the buffer's units into Units, which the tracker panel uses for formatting,
        /// and titles the vertical axis with them.
        /// </summary>
        public void RefreshCaptions()
        {
            // Update the trend panel.
            if (CaptureBuffer != null)
            {
                BufferDescriptionTextBlock.Text = CaptureBuffer.ToString();
                Units = CaptureBuffer.Units;
                UpdateTriggerWarning(CaptureBuffer.TriggerCount);
                VerticalAxis.Title = Units == null ?  "[Missing Units]"  : Units.Verbose;
            }
            RefreshBufferFilename();
        }
        /// <summary>
        /// The text block shows only the file name, and the tooltip carries the full path.
        /// </summary>
        public void RefreshBufferFilename()
        {
            if (CaptureBuffer != null)
            {
                BufferFilenameTextBlock.Text = System.IO.Path.GetFileName(CaptureBuffer.Filename);
                BufferFilenameTextBlock.ToolTip = CaptureBuffer.Filename;
            }
            else
            {
                BufferFilenameTextBlock.ToolTip = BufferFilenameTextBlock.Text = "";
            }
        }

        private int UpdatesInProgress;
        private const int ExcessiveUpdatesInProgress = 4;

        /// <summary>
        /// Does nothing until both computations and a buffer exist. With cursors hidden, only pulse
        /// markers are cleared. In pyro mode the bounds are still taken from the cursors, but
        /// shading and pulse analysis are skipped. The statistics panel is updated in every case
        /// that gets past the first check.
        /// </summary>
        public void UpdateComputations()
        {
            if (Computations == null || CaptureBuffer == null)
            {
                return;
            }

            UpdatesInProgress++;

            using (new ShowBusy(this))
            {
                // Compute statistics and display them.
                if (CursorsVisible)
                {
                    // Must run first, because the slice, the shading and the computations below
                    // all read the bounds set here from the cursor values.
                    SelectionCursorsToBufferBounds();
                    if (!PyroMode)
                    {
                        AreaSeries_AttachData(CaptureBuffer.Slice(BufferBounds));
                        Computations.AttachCaptureBuffer(CaptureBuffer);
                        // Placed after the attach so the markers are drawn from analyzer results
                        // produced with the current bounds.
                        UpdatePulseAnnotations();
                    }
                }
                else
                {

                    ClearPulseAnnotations();
                }

                StatisticsPanel.Update();
            }
            UpdatesInProgress--;
        }     
        #endregion

        #region Pulse Analysis
        /// <summary>
        /// Pyro mode forces false. ShowCursors_IsChecked is set before UpdateSelectionCursors, so
        /// when ShowSelectionCursors calls back into this method the check is already true and the
        /// nesting stops after one level. Both branches end in UpdateComputations.
        /// </summary>
        public void ShowPulseAnalysis(bool enabled)
        {
            enabled &= !PyroMode;
            if (enabled)
            {
                if (!ViewModel.ShowCursors_IsChecked)
                {
                    ViewModel.ShowCursors_IsChecked = true;
                    UpdateSelectionCursors();
                }
                UpdatePulseAnnotations();           
            }
            else
            {
                TrackerPulseInfo.Visibility = Visibility.Collapsed;
                ClearPulseAnnotations();
            }
            UpdateComputations();
        }

        public void HidePulseAnalysis()
        {
            ShowPulseAnalysis(false);
        }
        #endregion

        #region Pulse Analysis Settings
        private void PulseAnalysisSettingsWindow_PulseAnalysisOptionsChanged(PulseAnalysisOptions obj, bool recalculate)
        {
            PulseAnalysisOptionsChanged(recalculate);
        }

        /// <summary>
        /// ShowPulseAnalysis always runs UpdateComputations, so computations are redone even when
        /// recalculate is false.
        /// </summary>
        public void PulseAnalysisOptionsChanged(bool recalculate)
        {
            if (recalculate)
            {
                UpdateComputations();
            }
            ShowPulseAnalysis(PulseAnalysisOptions.PulseAnalysisEnabled);
            // Pulls the thresholds from the options into the three level markers.
            LoadMarkerLevelValues();
            StatisticsPanel.Update();
            UpdatePulseAnnotations();
        }
        #endregion

        #region Public accessors
        /// <summary>
        /// When Maximum is positive infinity, the axis's actual maximum is returned instead. For
        /// example, an axis with no fixed limit that spans 0 to 0.05 gives 0.05.
        /// </summary>
        public double ChartMaximum
        {
            get
            {
                double ret = VerticalAxis.Maximum;
                if (ret == Double.PositiveInfinity)
                {
                    ret = VerticalAxis.ActualRange.Maximum;
                }
                return ret;
            }
        }

        /// <summary>
        /// The same fallback for the lower limit, used when Minimum is negative infinity.
        /// </summary>
        public double ChartMinimum
        {
            get
            {
                double ret = VerticalAxis.Minimum;
                if (ret == Double.NegativeInfinity)
                {
                    ret = VerticalAxis.ActualRange.Minimum;
                }
                return ret;
            }
        }
        #endregion
        #endregion

        #region Debug helpers
        /// <summary>
        /// Calls to this compile away unless TRACE is defined. Each helper below also needs its own
        /// symbol, because ConditionalAttribute drops the call at the call site, so both symbols
        /// must be set for output.
        /// </summary>
        [Conditional("TRACE")]
        protected void Trace(string format, params object[] args)
        {
            Debug.WriteLine(format, args);
        }

        [Conditional("TRACE_LOADED")]
        public void TraceLoaded(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_DATASOURCE")]
        public void TraceDatasource(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_SEARCH")]
        public void TraceSearch(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_CURSORS")]
        public void TraceCursors(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_ELAPSED")]
        public void TraceElapsed(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_COMPUTATIONS")]
        public void TraceComputations(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_CURSOR_MOTION")]
        public void TraceCursorMotion(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_MOUSE")]
        public void TraceMouse(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_WHEEL")]
        public void TraceWheel(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_CHANGES")]
        public void TraceChanges(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_TRIGGERS")]
        public void TraceTriggers(string fmt, params object[] args) { Trace(fmt, args); }
        [Conditional("TRACE_COLLECTION_CHANGED")]
        public void TraceCollectionChanged(string fmt, params object[] args) { Trace(fmt, args); }


        [Conditional("TRACE_COMBO_BOXES")]
        public void TraceCombos(string fmt, params object[] args) { Trace(fmt, args); }
        /// <summary>
        /// Overload that writes a combo box under a name, using the same symbol as the format
        /// version above.
        /// </summary>
        [Conditional("TRACE_COMBO_BOXES")]
        public void TraceCombos(string name, ComboBoxEditor combo) { Trace("{0}: {1}", name, combo);}
        [Conditional("TRACE_SCALE_UPDATE")]
        public void TraceUpdate(string fmt, params object[] args) { Trace(fmt, args); }
        #endregion
    }
}
