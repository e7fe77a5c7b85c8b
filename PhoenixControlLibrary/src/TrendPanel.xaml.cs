/*
 * Manages TrendPanel's chart overlays: selection and tracker cursors, pulse threshold markers,
 * trigger and pulse-timing lines, the shaded selection area, mouse dragging, and the buffer import
 * and export dialogs. Selection cursor values flow into the shared BufferBounds and the buffer
 * header, and each completed cursor move ends in UpdateComputations. The cursor objects are built
 * once and reused, and two flags record whether they are on the chart; ClearAllAnnotations resets
 * both flags because it removes those objects too. Mouse handlers find a cursor under the pointer,
 * suspend zooming while it is dragged, and raise its Moved event on release.
 */
namespace PhoenixControlLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Microsoft.Win32;

    using PhoenixControlLibrary.Annotations;
    using PhoenixControlLibrary.Scaling;

    using PhoenixLibrary;
    using PhoenixLibrary.ImportExport;
    using PhoenixLibrary.ViewModels;

    using SharedLibrary;

    using Telerik.Charting;
    using Telerik.Windows.Controls.ChartView;

    using ValueRange = Telerik.Charting.ValueRange<double>;

    public partial class TrendPanel : UserControl
    {
        #region Public fields
        #region Annotations
        /// <summary>
        /// Built once by CreateCursorAnnotations. Its being non-null means every cursor and marker
        /// object below already exists.
        /// </summary>
        public CursorAnnotation[] SelectionAnnotations;
        protected CursorAnnotationVertical LeftCursor;
        protected CursorAnnotationVertical RightCursor;
        protected CursorAnnotationHorizontal TopCursor;
        protected CursorAnnotationHorizontal BottomCursor;

        public ThresholdLevelCursor[] PulseLevelMarkers;
        protected ThresholdLevelCursor LowerPulseLevelMarker;
        protected ThresholdLevelCursor MiddlePulseLevelMarker;
        protected ThresholdLevelCursor UpperPulseLevelMarker;

        public List<CartesianChartAnnotation> TrackerAnnotations;
        protected CursorAnnotationVertical VerticalTrackingCursor;
        protected CursorAnnotationHorizontal HorizontalTrackingCursor;
        protected TrackerIntersectAnnotation IntersectSymbol;
        #endregion

        public bool CursorsVisible { get; protected set; }
        public bool TrackerVisible { get; protected set; }
        /// <summary>
        /// Null while the tracker is hidden. Otherwise each read builds a new position from the
        /// intersect symbol's current X and Y.
        /// </summary>
        public BufferPosition TrackerLocation
        {
            get
            {
                if (!TrackerVisible || IntersectSymbol == null)
                {
                    return null;
                }
                return new BufferPosition { X = IntersectSymbol.X, Y = IntersectSymbol.Y };
            }
        }
        #endregion

        #region Annotations management
        private void AnnotationsAdd(CartesianChartAnnotation annotation)
        {
            Chart.Annotations.Add(annotation);
        }

        private void AnnotationsRemove(CartesianChartAnnotation annotation)
        {
            Chart.Annotations.Remove(annotation);
        }

        private void AnnotationsAddRange(IEnumerable<CartesianChartAnnotation> annotations)
        {
            if (annotations != null)
            {
                foreach (CartesianChartAnnotation annotation in annotations)
                {
                    AnnotationsAdd(annotation);
                }
            }
        }

        private void AnnotationsRemoveRange(IEnumerable<CartesianChartAnnotation> annotations)
        {
            if (annotations != null)
            {
                foreach (CartesianChartAnnotation annotation in annotations)
                {
                    AnnotationsRemove(annotation);
                }
            }
        }

        /// <summary>
        /// Matches are gathered first because removing from Chart.Annotations while enumerating it
        /// would break the enumeration. IsAssignableFrom lets an interface such as ITriggerMarker
        /// select every annotation class that implements it.
        /// </summary>
        private void AnnotationsRemoveType(Type annotationType)
        {
            List<CartesianChartAnnotation> targetsToRemove = new List<CartesianChartAnnotation>();
            foreach (CartesianChartAnnotation annotation in Chart.Annotations)
            {
                if (annotationType.IsAssignableFrom(annotation.GetType()))
                {
                    targetsToRemove.Add(annotation);
                }
            }
            AnnotationsRemoveRange(targetsToRemove);
        }

        private void AnnotationsRemoveTriggerMarkers()
        {
            AnnotationsRemoveType(typeof(ITriggerMarker));
        }

        /// <summary>
        /// Removes every annotation, including the selection, tracker and pulse markers, so
        /// SelectionAnnotationsAdded and TrackerAnnotationsAdded are cleared too.
        /// </summary>
        public void ClearAllAnnotations()
        {
            Chart.Annotations.Clear();
            SelectionAnnotationsAdded = TrackerAnnotationsAdded = false;
        }
        #endregion

        #region Selection cursors initialization and handling
        /// <summary>
        /// Runs once; later calls return early, so the same objects and event subscriptions serve
        /// every buffer. DefinePartners pairs left with right and bottom with top, and chains the
        /// threshold markers lower to middle and middle to upper.
        /// </summary>
        private void CreateCursorAnnotations()
        {
            if (SelectionAnnotations != null)
            {
                return; // already done
            }
            // Selection cursors:
            LeftCursor = new CursorAnnotationVertical();
            RightCursor = new CursorAnnotationVertical();
            TopCursor = new CursorAnnotationHorizontal();
            BottomCursor = new CursorAnnotationHorizontal();
            CursorAnnotation.DefinePartners(LeftCursor, RightCursor);
            CursorAnnotation.DefinePartners(BottomCursor, TopCursor);
            SelectionAnnotations = new CursorAnnotation[] { LeftCursor, RightCursor, TopCursor, BottomCursor };

            // let the selection annotations know who to tell when they move
            LeftCursor.Moved += SelectionAnnotation_MoveCompleted;
            RightCursor.Moved += SelectionAnnotation_MoveCompleted;
            TopCursor.Moved += SelectionAnnotation_MoveCompleted;
            BottomCursor.Moved += SelectionAnnotation_MoveCompleted;

            // Tracker cursors:
            VerticalTrackingCursor = new VerticalTrackingCursor();
            VerticalTrackingCursor.Moving += VerticalTrackingCursor_Moving;
            HorizontalTrackingCursor = new HorizontalTrackingCursor();
            HorizontalTrackingCursor.Moving += HorizontalTrackingCursor_Moving;

            IntersectSymbol = new TrackerIntersectAnnotation();
            IntersectSymbol.Moving += IntersectSymbol_Moving;
            TrackerAnnotations = new List<CartesianChartAnnotation>();
            TrackerAnnotations.Clear();
            TrackerAnnotations.AddRange(
                new CartesianChartAnnotation[] { VerticalTrackingCursor, HorizontalTrackingCursor, IntersectSymbol });

            // Pulse markers:
            LowerPulseLevelMarker = new ThresholdLevelCursor(PulseAnalysisOptions.LowerThreshold);
            MiddlePulseLevelMarker = new ThresholdLevelCursor(PulseAnalysisOptions.MiddleThreshold);
            UpperPulseLevelMarker = new ThresholdLevelCursor(PulseAnalysisOptions.UpperThreshold);
            CursorAnnotation.DefinePartners(LowerPulseLevelMarker, MiddlePulseLevelMarker);
            CursorAnnotation.DefinePartners(MiddlePulseLevelMarker, UpperPulseLevelMarker);
            // let the pulse level markers know who to tell when they move
            LowerPulseLevelMarker.Moved += PulseLevelMarker_MoveCompleted;
            MiddlePulseLevelMarker.Moved += PulseLevelMarker_MoveCompleted;
            UpperPulseLevelMarker.Moved += PulseLevelMarker_MoveCompleted;
            PulseLevelMarkers = new ThresholdLevelCursor[] { LowerPulseLevelMarker, MiddlePulseLevelMarker, UpperPulseLevelMarker };
            LoadMarkerLevelValues();
        }

        /// <summary>
        /// Dragging the vertical tracker carries the horizontal tracker and the intersect symbol to
        /// the same data point.
        /// </summary>
        private void VerticalTrackingCursor_Moving(DateTime dateTime, double measurement)
        {
            HorizontalTrackingCursor.Move(dateTime, measurement);
            IntersectSymbol.Move(dateTime, measurement);
        }
        private void HorizontalTrackingCursor_Moving(DateTime dateTime, double measurement)
        {
            IntersectSymbol.Move(dateTime, measurement);
        }
        /// <summary>
        /// Fires when a drag finishes, not while dragging, so statistics are recomputed once per
        /// move.
        /// </summary>
        private void SelectionAnnotation_MoveCompleted(Object sender)
        {
            UpdateComputations();
        }

        private void IntersectSymbol_Moving(DateTime dateTime, double measurement)
        {
            UpdateTrackerPanel(dateTime, measurement);
        }

        /// <summary>
        /// Any marker's move saves all three thresholds together, not only the one that moved.
        /// </summary>
        private void PulseLevelMarker_MoveCompleted(Object sender)
        {
            ThresholdLevelCursor marker = sender as ThresholdLevelCursor;
            if (marker != null)
            {
                Double value = (Double)marker.Value;
                Trace("PulseLevelMarker_MoveCompleted to {0}", value);
                SaveMarkerLevelValues();
            }
        }

        /// <summary>
        /// Writes the markers back into the options and recomputes. The settings service is then
        /// refreshed so its window shows the dragged values.
        /// </summary>
        private void SaveMarkerLevelValues()
        {
            PulseAnalysisOptions.SetThresholds((Double)LowerPulseLevelMarker.Value,
                (Double)MiddlePulseLevelMarker.Value, (Double)UpperPulseLevelMarker.Value);
            UpdateComputations();
            PulseAnalysisSettingsService.RefreshSettings();
        }

        private void LoadMarkerLevelValues()
        {
            LowerPulseLevelMarker.Value = PulseAnalysisOptions.LowerThreshold;
            MiddlePulseLevelMarker.Value = PulseAnalysisOptions.MiddleThreshold;
            UpperPulseLevelMarker.Value = PulseAnalysisOptions.UpperThreshold;
        }

        /// <summary>
        /// A selection already in BufferBounds, restored from a buffer header or kept from earlier,
        /// is shown as is. Only uninitialised bounds get the default middle-third placement.
        /// </summary>
        private void InitializeCursors()
        {
            if (BufferBounds.IsInitialized)
            {
                BufferBoundsToAnnotations();
            }
            else
            {
                RePositionCursors();
            }
        }

        /// <summary>
        /// Places the left and right cursors at one third and two thirds of the visible time span;
        /// for example, a visible span of 0 s to 9 s gives cursors at 3 s and 6 s. Top and bottom
        /// go to the highest and lowest measurement between them.
        /// </summary>
        private void RePositionCursors()
        {
            BufferBounds initialAxisBounds = new BufferBounds
            {
                First = HorizontalAxis.ActualVisibleRange.Minimum,
                Last = HorizontalAxis.ActualVisibleRange.Maximum,
                Upper = VerticalAxis.ActualVisibleRange.Maximum,
                Lower = VerticalAxis.ActualVisibleRange.Minimum
            };

            // Leaves the cursors and bounds unchanged when the axes have no valid visible range.
            if (!initialAxisBounds.IsInitialized)
            {
                Trace("InitialAxisBounds not Initialized ");
                return;
            }

            DateTime axisStart = initialAxisBounds.First;
            DateTime axisEnd = initialAxisBounds.Last;
            TimeSpan axisInterval = new TimeSpan((axisEnd - axisStart).Ticks / 3);

            DateTime selectionStart = axisStart + axisInterval;
            DateTime selectionEnd = selectionStart + axisInterval;
            LeftCursor.Value = selectionStart;
            RightCursor.Value = selectionEnd;
            // These start at the extremes so the first measurement in the slice replaces both. If
            // the slice is empty, or there is no buffer, the visible range is taken instead.
            Double bottom = Double.MaxValue;
            Double top = Double.MinValue;
            // set the bottom and top lines to the min and max within the selection range
            if (CaptureBuffer != null)
            {
                foreach (DataRecordSingle dr in CaptureBuffer.Slice(selectionStart, selectionEnd))
                {
                    if (bottom > dr.Measurement)
                    {
                        bottom = dr.Measurement;
                    }
                    if (top < dr.Measurement)
                    {
                        top = dr.Measurement;
                    }
                }
                // With an empty slice these assignments set MaxValue and MinValue. The fallback
                // below corrects BufferBounds, and BufferBoundsToAnnotations then overwrites the
                // cursors from it.
                BottomCursor.Value = bottom;
                TopCursor.Value = top;
            }
            if (bottom > top)
            {
                bottom = initialAxisBounds.Lower;
                top = initialAxisBounds.Upper;
            }
            BufferBounds.Set(selectionStart, selectionEnd, bottom, top);
            BufferBoundsToAnnotations();
        }

        /// <summary>
        /// The tracker goes to the middle of the visible time span, at the measurement of the
        /// record the buffer returns for that time. The intersect handler is called directly so the
        /// panel text follows.
        /// </summary>
        private void CenterTrackingCursor()
        {
            DateTime chartStart = HorizontalAxis.ActualVisibleRange.Minimum;
            DateTime chartEnd = HorizontalAxis.ActualVisibleRange.Maximum;
            TimeSpan chartInterval = new TimeSpan((chartEnd - chartStart).Ticks / 2);

            DateTime middle = chartStart + chartInterval;
            if (CaptureBuffer == null)
            {
                return;
            }

            double measurement = CaptureBuffer[middle].Measurement;
            VerticalTrackingCursor.Move(middle, measurement);
            IntersectSymbol_Moving(middle, measurement);
        }
        #endregion

        #region Populate trend annotations
        /// <summary>
        /// Caps on the number of trigger lines drawn; the lower cap applies when the buffer is a
        /// preview.
        /// </summary>
        public const int MaxTriggersInPreviewMode = 20;
        public const int MaxTriggersInTrendMode = 2000;

        public bool PreviewMode { get; protected set; }
        public int TriggerLimit { get; protected set; }
        public int TriggersShown { get; protected set; }

        /// <summary>
        /// Clears every annotation, including selection, tracker and pulse markers, not only old
        /// trigger lines.
        /// </summary>
        public void MarkTriggers()
        {
            ClearAllAnnotations();
            DisplayTriggers();
        }

        /// <summary>
        /// Walks the buffer once, adding a line at each energy boundary, a searching line wherever
        /// the search-mode bits change, and a trigger line for each trigger or sample. Only
        /// triggers count toward TriggerLimit, and stopping at the limit also ends the energy and
        /// search lines there.
        /// </summary>
        public void DisplayTriggers()
        {
            if (!ViewModel.ShowTriggerMarkers_IsChecked || PyroMode || CaptureBuffer == null)
            {
                return;
            }

            Stopwatch swTrigger = Stopwatch.StartNew();
            TriggerLimit = CaptureBuffer.IsPreview ? MaxTriggersInPreviewMode : MaxTriggersInTrendMode;
            TriggersShown = 0;

            // Starting from None means a first record already in search mode counts as a change
            // and gets a line.
            MeasurementFlags prev = MeasurementFlags.None;

            foreach (DataRecordSingle drs in CaptureBuffer)
            {
                if ((drs.Flags & MeasurementFlags.Energy_Boundary) != 0)
                {
                    MarkEnergyTime(drs.Timestamp);
                }

                // XOR keeps the bits that differ from the previous record, and the mask keeps only
                // search-mode bits. Entering or leaving search mode therefore gives a nonzero
                // result, while staying in it gives zero.
                bool search_change = ((drs.Flags ^ prev) & MeasurementFlags.SearchMode) != 0;
                prev = drs.Flags;
                if (search_change)
                {
                    MarkSearchingTime(drs.Timestamp);
                }

                if ((drs.Flags & MeasurementFlags.Trigger_Or_Sample) != 0)
                {
                    MarkTriggerTime(drs.Timestamp);

                    // Pre-increment: with a limit of 20, the 20th trigger line is drawn and then
                    // the loop stops.
                    if (++TriggersShown >= TriggerLimit)
                    {
                        break;
                    }
                }
            }
            MaybeMarkTriggerLevel(TriggerLevel);

            long trigger_ms = swTrigger.ElapsedMilliseconds;
            TraceElapsed("Trigger={0}", trigger_ms);
        }

        public void MarkTriggerTime(DateTime dateTime)
        {
            Chart.Annotations.Add(new GridLineAnnotationTriggerMarker(dateTime));
        }
        public void MarkSearchingTime(DateTime dateTime)
        {
            Chart.Annotations.Add(new GridLineAnnotationSearchingMarker(dateTime));
        }
        public void MarkEnergyTime(DateTime dateTime)
        {
            Chart.Annotations.Add(new GridLineAnnotationEnergyTimeMarker(dateTime));
        }
        /// <summary>
        /// Compares against the axis's Minimum and Maximum properties, not its actual range. If
        /// those limits are infinite, any level passes.
        /// </summary>
        public void MaybeMarkTriggerLevel(double? triggerLevel)
        {
            if (triggerLevel == null)
            {
                return;
            }
            double lowerMargin = VerticalAxis.Minimum;
            double upperMargin = VerticalAxis.Maximum;

            // check if the level falls within the axis limits
            double level = (double)triggerLevel;
            if (level < lowerMargin || level > upperMargin)
            {
                return;
            }
            MarkTriggerLevel(level);
        }                  
        public void MarkTriggerLevel(double triggerLevel)
        {
            Chart.Annotations.Add(new GridLineAnnotationTriggerLevel(triggerLevel));
        }

        /// <summary>
        /// Removes by interface, so only pulse markers implementing IPulseAnalysisMarker are
        /// cleared by this call.
        /// </summary>
        public void ClearPulseAnnotations()
        {
            AnnotationsRemoveType(typeof(IPulseAnalysisMarker));
        }

        /// <summary>
        /// Always clears first, so turning analysis off leaves no pulse markers. Zoom is suspended
        /// while markers are added and then restored to the user's chosen mode.
        /// </summary>
        public void UpdatePulseAnnotations()
        {
            ClearPulseAnnotations();
            if (!PulseAnalysisOptions.PulseAnalysisEnabled)
            {
                return;
            }
            DisableZoomMode();
            ShowAnalysisLevels();
            ShowAnalysisTimes();
            EnableZoomMode();
            if (ViewModel.ShowTrackerCursors_IsChecked)
            {
                UpdateTrackerPanel();
            }
        }

        /// <summary>
        /// The three threshold markers are the shared cursor objects, refreshed from the options
        /// before being added. The other level lines are new objects on each call, and the peak and
        /// average power lines read the mean pulse results.
        /// </summary>
        public void ShowAnalysisLevels()
        {
            if (PulseAnalysisOptions.ShowAnalysisLevelLow_IsChecked)
            {
                LowerPulseLevelMarker.Value = PulseAnalysisOptions.LowerThreshold;
                Chart.Annotations.Add(LowerPulseLevelMarker);
            }
            if (PulseAnalysisOptions.ShowAnalysisLevelMiddle_IsChecked)
            {
                MiddlePulseLevelMarker.Value = PulseAnalysisOptions.MiddleThreshold;
                Chart.Annotations.Add(MiddlePulseLevelMarker);
            }
            if (PulseAnalysisOptions.ShowAnalysisLevelHigh_IsChecked)
            {
                UpperPulseLevelMarker.Value = PulseAnalysisOptions.UpperThreshold;
                Chart.Annotations.Add(UpperPulseLevelMarker);
            }
            if (PulseAnalysisOptions.ShowEnergyBaselineLevel_IsChecked)
            {
                Chart.Annotations.Add(new EnergyBaselineMarker(PulseAnalysisOptions.EnergyBaseline));
            }
            if (PulseAnalysisOptions.ShowMaximumLevel_IsChecked)
            {
                Chart.Annotations.Add(new MinMaxMeanLevelMarker(PulseAnalysisOptions.MaximumThreshold));
            }
            if (PulseAnalysisOptions.ShowPeakPowerLevel_IsChecked)
            {
                Chart.Annotations.Add(new PeakPowerLevelMarker(PulseAnalysisResults.Mean.PeakPower));
            }
            if (PulseAnalysisOptions.ShowAveragePowerLevel_IsChecked)
            {
                Chart.Annotations.Add(new MinMaxMeanLevelMarker(PulseAnalysisResults.Mean.AveragePower));
            }
        }
        /// <summary>
        /// Adds one set of enabled markers for each pulse in the analyzer's results.
        /// </summary>
        public void ShowAnalysisTimes()
        {
            foreach (PulseProperties pulse in PulseAnalyzer.Results.Pulses)
            {
                MarkPulse(pulse);
            }
        }
        /// <summary>
        /// Rise, fall, middle and energy times all use the same start and stop marker classes. Each
        /// option flag is checked on its own, so any mix can be shown.
        /// </summary>
        public void MarkPulse(PulseProperties pulse)
        {
            if (PulseAnalysisOptions.ShowRiseTimeStart_IsChecked)
            {
                Chart.Annotations.Add(new StartTimeMarker(pulse.RiseStartTime));
            }
            if (PulseAnalysisOptions.ShowRiseTimeStop_IsChecked)
            {
                Chart.Annotations.Add(new StopTimeMarker(pulse.RiseStopTime));
            }
            if (PulseAnalysisOptions.ShowFallTimeStart_IsChecked)
            {
                Chart.Annotations.Add(new StartTimeMarker(pulse.FallStartTime));
            }
            if (PulseAnalysisOptions.ShowFallTimeStop_IsChecked)
            {
                Chart.Annotations.Add(new StopTimeMarker(pulse.FallStopTime));
            }
            if (PulseAnalysisOptions.ShowMiddleTimeStart_IsChecked)
            {
                Chart.Annotations.Add(new StartTimeMarker(pulse.MiddleStartTime));
            }
            if (PulseAnalysisOptions.ShowMiddleTimeStop_IsChecked)
            {
                Chart.Annotations.Add(new StopTimeMarker(pulse.MiddleStopTime));
            }
            if (PulseAnalysisOptions.ShowEnergyTimeStart_IsChecked)
            {
                Chart.Annotations.Add(new StartTimeMarker(pulse.Energy.StartTime));
            }
            if (PulseAnalysisOptions.ShowEnergyTimeStop_IsChecked)
            {
                Chart.Annotations.Add(new StopTimeMarker(pulse.Energy.StopTime));
            }
            if (PulseAnalysisOptions.ShowPeakPowerTime_IsChecked)
            {
                Chart.Annotations.Add(new PeakPowerTimeMarker(pulse.Energy.PeakPowerTime));
            }
        }
        #endregion

        #region ScaleManager line series
        public void ClearAreaSeries()
        {
            LowerAreaSeries.ItemsSource = MiddleAreaSeries.ItemsSource = UpperAreaSeries.ItemsSource = null;
        }

        /// <summary>
        /// Shades the selected slice only when pulse analysis is off. A non-negative baseline draws
        /// a flat line at that level. A negative baseline draws the flat line at zero plus a
        /// two-point line at the baseline; for example, -0.002 gives a middle line at 0 and a lower
        /// line at -0.002 from the first to the last record. Without computations the baseline is
        /// 0.
        /// </summary>
        public void AreaSeries_AttachData(IEnumerable<DataRecordSingle> source)
        {
            if (PulseAnalysisOptions.PulseAnalysisEnabled)
            {
                ClearAreaSeries();
                return;
            }

            UpperAreaSeries.ItemsSource = source;
            double baseline = Computations == null ? 0.0 : Computations.EnergyBaselineLevel;
            
            if (baseline >= 0)
            {
                MiddleAreaSeries.ItemsSource = FlatLine(source, baseline);
                LowerAreaSeries.ItemsSource = null;
            }
            else
            {
                MiddleAreaSeries.ItemsSource = FlatLine(source, 0);
                LowerAreaSeries.ItemsSource = BottomPart(source, baseline);
            }
        }

        /// <summary>
        /// Deferred: each time the series enumerates the result, a new record is built from every
        /// source record with Measurement set to level.
        /// </summary>
        public IEnumerable<DataRecordSingle> FlatLine(IEnumerable<DataRecordSingle> source, double level)
        {
            return source.Select(drs => new DataRecordSingle(drs) { Measurement = level });
        }

        /// <summary>
        /// An iterator yielding only two points, from the first and last records, which is enough
        /// for a horizontal segment. An empty source yields nothing.
        /// </summary>
        public IEnumerable<DataRecordSingle> BottomPart(IEnumerable<DataRecordSingle> source, double level)
        {
            if (source.Any())
            {
                yield return new DataRecordSingle(source.First()) { Measurement = level };
                yield return new DataRecordSingle(source.Last()) { Measurement = level };
            }
        }
        #endregion

        #region Chart selection management
        /// <summary>
        /// Stops the same cursor objects from being added twice. RemoveSelectionCursors and
        /// ClearAllAnnotations reset it.
        /// </summary>
        protected bool SelectionAnnotationsAdded;

        private void ShowCursorsAnyway_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            ShowSelectionCursors(true);
        }
        private void HideCursorsAnyway_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            ShowSelectionCursors(false);
        }

        /// <summary>
        /// Sets the view model, the computations and the local flag together so all three agree.
        /// Showing restores or places the cursors, adds them, snaps if asked and turns on pulse
        /// analysis if it is enabled; hiding turns analysis off, removes the cursors and clears the
        /// shading. UpdateComputations at the end sees the new CursorsVisible.
        /// </summary>
        public void ShowSelectionCursors(bool visible = true)
        {
            ViewModel.SelectionCursors_AreActive = visible;
            Computations.SelectionActive = visible;
            CursorsVisible = visible;
            using (new ShowBusyUntilIdle(this, ViewModel.IsRunning))
            {
                if (visible)
                {
                    InitializeCursors();
                    AddSelectionCursors();
                    if (ViewModel.SnapToTriggers_IsChecked)
                    {
                        MoveCursorsToTriggers();
                    }

                    if (PulseAnalysisOptions.PulseAnalysisEnabled)
                    {
                        ShowPulseAnalysis(true);
                    }
                }
                else
                {
                    if (PulseAnalysisOptions.PulseAnalysisEnabled)
                    {
                        ShowPulseAnalysis(false);
                    }
                    RemoveSelectionCursors();
                    ClearAreaSeries();
                }
                UpdateComputations();
            }
        }

        private void HideSelectionCursors()
        {
            ShowSelectionCursors(false);
        }

        private void UpdateSelectionCursors()
        {
            ShowSelectionCursors(ViewModel.ShowCursors_IsChecked);
        }

        /// <summary>
        /// The casts expect DateTime values on the left and right cursors and doubles on the top
        /// and bottom. The bounds are also written into the buffer header, and the bottom level
        /// becomes the energy baseline lower cursor level.
        /// </summary>
        private void SelectionCursorsToBufferBounds()
        {
            DateTime first = (DateTime)LeftCursor.Value;
            DateTime last = (DateTime)RightCursor.Value;
            double upper = (double)TopCursor.Value;
            double lower = (double)BottomCursor.Value;
            PulseAnalysisOptions.EnergyBaselineLowerCursorLevel = lower;

            BufferBounds.Set(first, last, lower, upper);
            CaptureBuffer.Header.SetBufferBounds(BufferBounds);
        }

        /// <summary>
        /// The reverse of SelectionCursorsToBufferBounds: cursors take their values from the shared
        /// bounds.
        /// </summary>
        private void BufferBoundsToAnnotations()
        {
            LeftCursor.Value = BufferBounds.First;
            RightCursor.Value = BufferBounds.Last;
            TopCursor.Value = BufferBounds.Upper;
            BottomCursor.Value = BufferBounds.Lower;
        }

        /// <summary>
        /// Values are refreshed from the bounds on every call, but the objects are added to the
        /// chart only once.
        /// </summary>
        protected void AddSelectionCursors()
        {
            BufferBoundsToAnnotations();
            if (!SelectionAnnotationsAdded)
            {
                AnnotationsAddRange(SelectionAnnotations);
                SelectionAnnotationsAdded = true;
            }
        }

        protected void RemoveSelectionCursors()
        {
            AnnotationsRemoveRange(SelectionAnnotations);
            SelectionAnnotationsAdded = false;
        }
        #endregion

        #region Tracker management
        protected bool TrackerAnnotationsAdded;

        private void UpdateTrackerCursors()
        {
            ShowTrackerCursors(ViewModel.ShowTrackerCursors_IsChecked);
        }

        public void ShowTrackerCursors(bool enabled)
        {
            if (enabled)
            {
                EnableTrackerCursors();
            }
            else
            {
                DisableTrackerCursors();
            }
        }

        protected void AddTrackerCursors()
        {
            if (!TrackerAnnotationsAdded)
            {
                AnnotationsAdd(HorizontalTrackingCursor);
                AnnotationsAdd(VerticalTrackingCursor);
                AnnotationsAdd(IntersectSymbol);
                TrackerAnnotationsAdded = true;
            }
        }
        protected void RemoveTrackerCursors()
        {
            AnnotationsRemove(HorizontalTrackingCursor);
            AnnotationsRemove(VerticalTrackingCursor);
            AnnotationsRemove(IntersectSymbol);
            TrackerAnnotationsAdded = false;
        }

        /// <summary>
        /// Re-centres the tracker on every enable, so toggling the option moves it back to the
        /// middle of the view.
        /// </summary>
        private void EnableTrackerCursors()
        {
            AddTrackerCursors();
            TrackerOptionsPanel.Visibility = Visibility.Visible;
            TrackerVisible = true;
            CenterTrackingCursor();
        }

        /// <summary>
        /// Also clears the view-model check, so closing with the panel button leaves the menu state
        /// matching.
        /// </summary>
        private void DisableTrackerCursors()
        {
            RemoveTrackerCursors();
            TrackerOptionsPanel.Visibility = Visibility.Collapsed;
            ViewModel.ShowTrackerCursors_IsChecked = false;
            TrackerVisible = false;
        }

        private void TrackerCloseButton_Click(Object sender, RoutedEventArgs e)
        {
            DisableTrackerCursors();
        }

        /// <summary>
        /// Formats the time (or pulse ID when PyroMode is passed through) and the value, and stores
        /// the tracker position in the buffer header. With pulse analysis on, it shows the index,
        /// middle width and energy of the pulse FindPulse returns for that time, or blanks the
        /// fields when there is none.
        /// </summary>
        private void UpdateTrackerPanel(DateTime dateTime, double measurement)
        {
            TrackerHorizontalTextBlock.Text = ValueFormatter.FormatWithSuffix(dateTime, PyroMode, true);
            TrackerVerticalTextBlock.Text = ValueFormatter.FormatWithSuffix(measurement, Units);

            // Write the tracker position into the buffer header.
            CaptureBuffer.Header.BufferPosition = TrackerLocation;

            if (PulseAnalysisOptions.PulseAnalysisEnabled)
            {
                TrackerPulseInfo.Visibility = Visibility.Visible;
                PulseProperties pp = PulseAnalyzer.Results.FindPulse(dateTime);
                if (pp != null)
                {
                    TrackerPulseIndexTextBlock.Text = ValueFormatter.Format(pp.Index);
                    TrackerPulseWidthTextBlock.Text = ValueFormatter.FormatWithSuffix(pp.MiddleWidth, Units.Seconds);
                    TrackerPulseEnergyTextBlock.Text = ValueFormatter.FormatWithSuffix(pp.Energy.Total, Units.Joules);
                }
                else
                {
                    TrackerPulseIndexTextBlock.Text = TrackerPulseWidthTextBlock.Text = TrackerPulseEnergyTextBlock.Text = "";
                }
            }
            else
            {
                TrackerPulseInfo.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Refreshes the panel from the intersect symbol's current position.
        /// </summary>
        private void UpdateTrackerPanel()
        {
            UpdateTrackerPanel(TrackerLocation.X, TrackerLocation.Y);
        }
        #endregion

        #region Mouse interaction
        /// <summary>
        /// Distance, in chart screen coordinates, within which the pointer picks up a cursor;
        /// NormalDistance is compared with it.
        /// </summary>
        public const int CursorWidth = 8;
        private CursorAnnotation SelectedCursor;
        private bool CursorMoved;
        private Cursor OriginalCursor;

        /// <summary>
        /// Returns the first visible cursor in annotation order that lies within CursorWidth, which
        /// is not necessarily the nearest one.
        /// </summary>
        protected CursorAnnotation SelectClosestCursor(Double x, Double y, DateTime timestamp, Double measurement)
        {
            foreach (CursorAnnotation cursor in CursorAnnotations)
            {
                if (cursor.IsVisible && cursor.NormalDistance(ConvertToPoint, x, y, timestamp, measurement) < CursorWidth)
                {
                    return cursor;
                }
            }
            return null;
        }

        /// <summary>
        /// The converter handed to NormalDistance. Any exception from the chart becomes false with
        /// an empty point instead of propagating.
        /// </summary>
        public Boolean ConvertToPoint(DateTime timestamp, double measurement, out Point p)
        {
            try
            {
                p = Chart.ConvertDataToPoint(new DataTuple(timestamp, measurement));
                return true;
            }
            catch
            {
                p = new Point();
            }
            return false;
        }

        /// <summary>
        /// Also sets the mouse pointer: the cursor's own shape while hovering one, otherwise the
        /// shape saved on entering the chart.
        /// </summary>
        protected CursorAnnotation SearchForCursor(MouseEventArgs e)
        {
            Point pos;
            DateTime datetime;
            double amplitude;
            if (MouseToData(e, out pos, out datetime, out amplitude))
            {
                CursorAnnotation cursor = SelectClosestCursor(pos.X, pos.Y, datetime, amplitude);
                if (cursor != null)
                {
                    this.Cursor = cursor.ActiveCursor;
                }
                else if (Cursor != OriginalCursor)
                {
                    this.Cursor = OriginalCursor;
                }
                return cursor;
            }
            return null;
        }

        /// <summary>
        /// Vertical cursors are pinned to data. With snapping on they jump to the nearest trigger
        /// record; otherwise they go to the record for the pointer time and take that record's
        /// measurement. Horizontal cursors take the pointer position as it is.
        /// </summary>
        private void MoveCursor(MouseEventArgs e)
        {
            Point pos;
            DateTime datetime;
            double amplitude;
            if (SelectedCursor != null && MouseToData(e, out pos, out datetime, out amplitude))
            {
                if (ViewModel.SnapToTriggers_IsChecked && SelectedCursor.IsVertical)
                {
                    uint triggerindex = CaptureBuffer.FindClosestTrigger(datetime);
                    DataRecordSingle src = CaptureBuffer[triggerindex];
                    datetime = src.Timestamp;
                    amplitude = src.Measurement;
                }
                else if (SelectedCursor.IsVertical)
                {
                    DataRecordSingle src = CaptureBuffer[datetime];
                    datetime = src.Timestamp;
                    amplitude = src.Measurement;
                }
                SelectedCursor.Move(datetime, amplitude);
                CursorMoved = true;
            }
        }

        /// <summary>
        /// Fails when neither cursors nor tracker are shown, when the chart cannot convert the
        /// point, or when the point lies outside the visible ranges. The position is set in every
        /// case.
        /// </summary>
        private Boolean MouseToData(MouseEventArgs e, out Point pos, out DateTime datetime, out Double measurement)
        {
            pos = e.GetPosition(Chart);
            datetime = DateTime.MinValue;
            measurement = 0.0;
            if (!CursorsVisible && !TrackerVisible)
            {
                return false;
            }
            try
            {
                DataTuple dt = Chart.ConvertPointToData(pos);
                if (dt == null || dt.FirstValue == null || dt.SecondValue == null)
                {
                    return false;
                }
                datetime = (DateTime)dt.FirstValue;
                measurement = (double)dt.SecondValue;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            return InRange(datetime, measurement);
        }

        /// <summary>
        /// Both bounds are inclusive on each axis, so a point exactly on an edge counts as in
        /// range.
        /// </summary>
        public Boolean InRange(DateTime datetime, double measurement)
        {
            ValueRange<DateTime> xRange = HorizontalAxis.ActualVisibleRange;
            ValueRange<Double> yRange = VerticalAxis.ActualVisibleRange;
            return xRange.Minimum <= datetime && datetime <= xRange.Maximum
                && yRange.Minimum <= measurement && measurement <= yRange.Maximum;
        }

        /// <summary>
        /// Saves the pointer shape that SearchForCursor and Chart_MouseLeave restore.
        /// </summary>
        private void Chart_MouseEnter(Object sender, MouseEventArgs e)
        {
            OriginalCursor = Cursor;
            SelectedCursor = null;
        }
        /// <summary>
        /// Leaving the chart mid-drag finishes the move as a button release would.
        /// </summary>
        private void Chart_MouseLeave(Object sender, MouseEventArgs e)
        {
            Cursor = OriginalCursor;
            CompleteMove();
        }
        private void Chart_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            SelectedCursor = SearchForCursor(e);
            if (SelectedCursor != null)
            {
                DisableZoomMode();
                CursorMoved = false;

                // marking this event as handled defeats the zooming behavior.
                e.Handled = true;
            }
        }

        private void Chart_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            // Only a release that ends a cursor drag is kept from the chart's own handling.
            e.Handled = SelectedCursor != null;
            CompleteMove();
        }

        /// <summary>
        /// Raises Moved only if the cursor actually moved, so a click without a drag causes no
        /// recomputation. Zoom is restored in every case.
        /// </summary>
        private void CompleteMove()
        {
            if (CursorMoved)
            {
                SelectedCursor.OnMoved();
            }
            EnableZoomMode();
            SelectedCursor = null;
            CursorMoved = false;
        }

        /// <summary>
        /// During a left-button drag the picked cursor follows the pointer; otherwise hovering only
        /// updates the pointer shape.
        /// </summary>
        private void Chart_MouseMove(Object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && SelectedCursor != null)
            {
                MoveCursor(e);
            }
            else
            {
                SearchForCursor(e);
            }
            e.Handled = true;      // marking this event as handled defeats the zooming behavior.
        }
        #endregion

        #region Trigger seeking
        /// <summary>
        /// Only the left and right cursors snap; computations then run once for both moves.
        /// </summary>
        private void MoveCursorsToTriggers()
        {
            if (CaptureBuffer == null)
            {
                return;
            }
            MoveCursorToTrigger(LeftCursor);
            MoveCursorToTrigger(RightCursor);
            UpdateComputations();
        }

        /// <summary>
        /// FindClosestTrigger returns a record index, and the cursor goes to that record's time and
        /// measurement.
        /// </summary>
        private void MoveCursorToTrigger(CursorAnnotationVertical cursor)
        {
            uint finalpoint = CaptureBuffer.FindClosestTrigger((DateTime)cursor.Value);
            DataRecordSingle src = CaptureBuffer[finalpoint];
            DateTime datetime = src.Timestamp;
            cursor.Move(datetime, src.Measurement);
        }
        #endregion

        #region Mouse wheel -- IGNORE
        /// <summary>
        /// Only traces the wheel position and the visible time range; nothing on the chart is
        /// changed here.
        /// </summary>
        private void Chart_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
            Point pos = e.GetPosition(Chart);
            ValueRange<DateTime> axisrange = HorizontalAxis.ActualVisibleRange;

            TraceWheel("MouseWheel({0}) at {1}, {2} axis {3} - {4}",
                e.Delta, pos.X, pos.Y, axisrange.Minimum, axisrange.Maximum);
        }

        private void Chart_PreviewKeyUp(Object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region Import/Export Buffer
        /// <summary>
        /// With a selection shown, the user chooses the selection only, the whole buffer, or
        /// cancels. The last name and filter seed the dialog, falling back to the default path.
        /// They are stored once the dialog is accepted, before the export runs, so they are kept
        /// even if the export throws. Export-library errors and other exceptions get different
        /// titles, and either ends without refreshing the file name.
        /// </summary>
        public void ExportBufferDataDialog()
        { 
            // Allow the user to export the entire buffer, or just the selected range.
            bool exportselectionOnly = false;
            if (CursorsVisible)
            {
                MessageBoxResult mbr = MessageBox.Show(
                    "You have a selection active in the Trend panel. Do you wish to export all of the data in the capture buffer or just the data in the selected region?\n\n" +
                    "Click Yes to export only the data in the selected region.\n\n" +
                    "Click No to export all the data in the buffer.\n\n" +
                    "Click Cancel to cancel the request. ",
                    "Export Selection Only Or Entire Buffer?", 
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    
                if (mbr == MessageBoxResult.Cancel)
                {
                    return; // let the user cancel.
                }
                exportselectionOnly = (mbr == MessageBoxResult.Yes);
            }

            int filterIndex = ExportFilterIndex;
            string initName = PreviousExportFilename;
            if (String.IsNullOrWhiteSpace(initName))
            {
                initName = Pathnames.ImportExportBufferDefault;
            }

            ExportDialog saveFileDialog = new ExportDialog
            {
                Title = "Export Capture Buffer to File",
                InitialDirectory = System.IO.Path.GetDirectoryName(initName),
                FileName = initName,
                FilterIndex = filterIndex,
            };

            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                PreviousExportFilename = saveFileDialog.FileName;
                ExportFilterIndex = saveFileDialog.FilterIndex;

                using (new ShowBusyUntilIdle(this))
                {
                    try
                    {
                        PhoenixMeter.Export(saveFileDialog.TrueFileNameWithCorrectExtension, exportselectionOnly);
                    }
                    catch (PhoenixLibrary.ImportExport.Exception eEx)
                    {
                        ShowError(eEx.Message, "Error during file Export");
                        return;
                    }
                    catch (System.Exception eEx)
                    {
                        ShowError(eEx.Message, "Exception during file Export");
                        return;
                    }
                }
                RefreshBufferFilename();
            }
        }

        /// <summary>
        /// A previous name that no longer exists on disk is replaced by the default path. The
        /// filter index is shared with export, so it selects the same position in this filter list.
        /// </summary>
        public void ImportBufferDataDialog()
        {
            int filterIndex = ExportFilterIndex;
            string initName = PreviousImportFilename;
            if (String.IsNullOrWhiteSpace(initName) || !System.IO.File.Exists(initName))
            {
                initName = Pathnames.ImportExportBufferDefault;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = "Import Capture Buffer from File",
                    InitialDirectory = System.IO.Path.GetDirectoryName(initName),
                    CheckPathExists = true,
                    FileName = initName,
                    CheckFileExists = true,
                    Multiselect = false,
                    Filter = "Comma-Separated Files (*.csv)|*.csv|Tab-Separated Files (*.tsv)|*.tsv|Tab-Separated Files (*.txt)|*.txt|All Files (*.*)|*.*",
                    FilterIndex = filterIndex,
                    DefaultExt = ImporterExporter.DefaultExtension,
                    AddExtension = true,
                };

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                ImportBufferData(openFileDialog.FileName);
                PreviousImportFilename = openFileDialog.FileName;
                ExportFilterIndex = openFileDialog.FilterIndex;
            }
        }

        /// <summary>
        /// Stores the name before importing, and any exception is shown in a message box rather
        /// than thrown to the caller.
        /// </summary>
        public void ImportBufferData(string filename)
        {
            PreviousImportFilename = filename;
            using (new ShowBusyUntilIdle(this))
            {
                try
                {
                    PhoenixMeter.Import(filename);
                    return;
                }
                catch (System.Exception ex)
                {
                    ShowError(ex.Message, "Exception during file Import");
                }
            }
        }

        protected void ShowError(String message, String title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error );
        }

        /// <summary>
        /// Imports again from the last name given to ImportBufferData.
        /// </summary>
        public void ImportPreviousFilename()
        {
            ImportBufferData(PreviousImportFilename);
        }

        #endregion

        #region Pulse analysis menu
        /// <summary>
        /// Opens the report dialog modally for the current meter.
        /// </summary>
        private void PulseAnalysisExportResults_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            new PulseAnalysisWriteReportDialog(PhoenixMeter).ShowDialog();
        }

        /// <summary>
        /// The settings service is the program's one settings window, which closing only hides.
        /// </summary>
        private void PulseAnalysisSettings_MenuItem_Click(Object sender, RoutedEventArgs e)
        {
            (PulseAnalysisSettingsService as Window)?.Show();
        }
        #endregion
    }
}
