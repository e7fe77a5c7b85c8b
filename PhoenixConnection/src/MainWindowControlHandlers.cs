/*
 * Event handlers for the main window's ribbon controls: they pass user edits on to the connected
 * meter and keep the controls in step with the meter's values. In the wavelength combo, typing
 * marks an edit as pending. Enter or loss of focus commits it through WavelengthCombo_AddNew,
 * which checks the value, stores it and reloads the list, while Escape restores the meter's
 * current wavelength. Most handlers that write to the meter return early unless MeterIsOpen is
 * true. The SetValue helpers detach the SelectionChanged handler while they select an item, so
 * code-driven updates never write back to the meter. Text fields use a pair of handlers: a
 * validator that returns null to accept or a message to reject, and an AcceptText that converts
 * the text and writes it. The define enables the Conditional NotifyWavelengthAddition call in this
 * file.
 */
#define NOTIFY_WAVELENGTH_ADDITION

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;

using PhoenixLibrary;
using SharedLibrary;
using PhoenixControlLibrary;

namespace PhoenixConnection
{
    public partial class MainWindow : RibbonWindow, ILocationAndSize
    {
        #region "  Wavelength ComboBox"

        /// <summary>
        /// Copies the sender's control template to the clipboard as XML; a sender that is not a
        /// Control is ignored.
        /// </summary>
        private void WavelengthCombo_CopyTemplate_Click(object sender, RoutedEventArgs e)
        {
            var combo = sender as Control;
            if (combo == null) return;

            Clipboard.SetText(Templates.ToXml(Templates.GetTemplate(combo)));
            Trace("Template saved to clipboard");
        }

        /// <summary>
        /// Always dumps the visual tree of Wavelength_Combo, whatever the sender is.
        /// </summary>
        private void WavelengthCombo_VisualTreeToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ComboContextMenuFixer.VisualTreeAsString(Wavelength_Combo));
        }

        /// <summary>
        /// A pending edit exists exactly while WavelengthCombo_ActiveCombo is non-null. Text input
        /// sets it, and commit or cancel clears it.
        /// </summary>
        private bool WavelengthCombo_ChangesPending { get { return WavelengthCombo_ActiveCombo != null; } }

        private void WavelengthCombo_SetPending(ComboBox combo)
        {
            WavelengthCombo_ActiveCombo = combo;
        }

        private void WavelengthCombo_ClearPending() { WavelengthCombo_ActiveCombo = null; }

        /// <summary>
        /// Reverts only when a meter is open and an edit is pending. Pending is cleared first, then
        /// the display is reset to the meter's wavelength and the list is rebuilt, so the typed
        /// text is thrown away.
        /// </summary>
        private void WavelengthCombo_CancelPending()
        {
            if (!MeterIsOpen) return;

            if (WavelengthCombo_ChangesPending)
            {
                WavelengthCombo_ClearPending();

                Wavelength_SetValue(Meter.WavelengthCorrection);

                ReloadWavelengthCombo();
            }
        }

        /// <summary>
        /// Enter commits a pending edit and Escape cancels it; other keys pass through untouched.
        /// </summary>
        private void WavelengthCombo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (combo == null) return;

            switch (e.Key)
            {
                case Key.Enter:

                    // Enter is marked handled even when nothing is pending, so the combo never
                    // processes it itself; Escape is left unhandled.
                    e.Handled = true;

                    if (WavelengthCombo_ChangesPending)
                    {
                        // Pending is cleared before AddNew runs. A LostFocus raised while AddNew
                        // shows a message box then finds nothing pending and does not add the same
                        // text a second time.
                        WavelengthCombo_ClearPending();

                        WavelengthCombo_AddNew(combo.Text);
                    }

                    break;

                case Key.Escape:

                    WavelengthCombo_CancelPending();

                    break;
            }
        }

        /// <summary>
        /// Any text input marks the sender as the pending combo. A sender that is not a ComboBox
        /// stores null, which leaves nothing pending.
        /// </summary>
        private void WavelengthCombo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ComboBox combo = sender as ComboBox;

            WavelengthCombo_SetPending(combo);
        }

        /// <summary>
        /// Returns a trace suffix: the empty string for false and "  HANDLED" for true.
        /// </summary>
        private string Handled(bool handled)
        {
            if (!handled) return "";
            return "  HANDLED";
        }

        /// <summary>
        /// Losing focus commits a pending edit the same way Enter does, so a value typed and then
        /// left by tabbing or clicking is still added.
        /// </summary>
        private void WavelengthCombo_LostFocus(object sender, RoutedEventArgs e)
        {
            var combo = sender as ComboBox;

            if (combo != null && WavelengthCombo_ChangesPending)
            {
                WavelengthCombo_ClearPending();
                WavelengthCombo_AddNew(combo.Text);
            }
        }

        /// <summary>
        /// Strips the suffix before parsing. Text that does not parse as a uint is dropped without
        /// any message, for example empty text, a decimal, a negative number or a number above
        /// uint.MaxValue.
        /// </summary>
        private void WavelengthCombo_AddNew(string value)
        {
            uint wavelength;

            value = Validate.StripSuffix(value);

            if (uint.TryParse(value, out wavelength))
            {
                WavelengthCombo_AddNew(wavelength);
            }
        }

        /// <summary>
        /// Checks for a duplicate before checking the range; either failure shows a warning, calls
        /// CancelPending and returns without touching the table. On success the order is: add to
        /// the table, switch the meter, reload, then notify. The new value is therefore in the
        /// table when the combo is rebuilt around the meter's new setting.
        /// </summary>
        protected void WavelengthCombo_AddNew(uint wavelength)
        {

            if (WavelengthsTable.Contains(wavelength))
            {
                MessageBox.Show(string.Format(PhoenixLibrary.Properties.Resources.AddWavelengthConflictMessage, wavelength),
                                PhoenixLibrary.Properties.Resources.AddWavelengthConflictTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                WavelengthCombo_CancelPending();
                return;
            }

            if (!WavelengthsTable.ValidRange(wavelength))
            {
                MessageBox.Show(string.Format(PhoenixLibrary.Properties.Resources.AddWavelengthRangeErrorMessage, wavelength),
                                PhoenixLibrary.Properties.Resources.AddWavelengthConflictTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                WavelengthCombo_CancelPending();
                return;
            }

            WavelengthsTable.Add(wavelength);

            Meter.WavelengthCorrection = wavelength;

            ReloadWavelengthCombo();

            NotifyWavelengthAddition(wavelength);
        }

        /// <summary>
        /// Calls to this method are compiled only where NOTIFY_WAVELENGTH_ADDITION is defined; the
        /// define at the top of this file enables the call made from AddNew.
        /// </summary>
        [Conditional("NOTIFY_WAVELENGTH_ADDITION")]
        void NotifyWavelengthAddition(uint wavelength)
        {
            MessageBox.Show(string.Format(PhoenixLibrary.Properties.Resources.AddingWavelengthMessage, wavelength),
                            PhoenixLibrary.Properties.Resources.AddingWavelengthTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Opens a modal editor on WavelengthsTable, titled with the selected sensor's type, model
        /// and serial number. The meter and the combo are updated only when the window reports a
        /// change.
        /// </summary>
        private void EditWavelengthTable()
        {
            var window = new EditWavelengthsWindow(string.Format("{0} {1} {2}", SelectedSensor.SensorType,
                                                                                SelectedSensor.ModelName,
                                                                                SelectedSensor.SerialNumber), WavelengthsTable);
            window.ShowDialog();
            if (window.Changed)
            {
                // An AddedWavelength of 0 means no wavelength was added, so the meter's setting is
                // left alone.
                if (window.AddedWavelength != 0)
                {
                    Meter.WavelengthCorrection = window.AddedWavelength;
                }

                // Runs before the reload, so the rebuilt combo reflects a valid current wavelength
                // even when the user deleted the selected one.
                FixIfCurrentWavelengthIsRemoved();
                ReloadWavelengthCombo();
            }

            // Runs whether or not anything changed, so the combo always ends up showing the
            // meter's actual wavelength.
            Wavelength_SetValue(Meter.WavelengthCorrection);
        }

        private void EditWavelengthsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditWavelengthTable();
        }
        #endregion

        #region "  Area"
        /// <summary>
        /// The operating mode is updated with the new flag before the meter's own area-correction
        /// flag is set.
        /// </summary>
        private void AreaCorrectionEnabled_Click(object sender, RoutedEventArgs e)
        {
            bool enabled = AreaCorrectionEnabledCheckbox.IsChecked.Value;

            OperatingMode_Set(OperatingMode, enabled);
            Meter.AreaCorrection_Enabled = enabled;
        }
        
        /// <summary>
        /// Switching to Diameter requires the current correction value to lie within the meter's
        /// diameter limits; switching away from Diameter needs no check. The two range checks are
        /// separate ifs, so if both matched, the maximum and its message would win.
        /// </summary>
        private void AreaCorrectionDimension_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!MeterIsOpen) return;
            
            var option = AreaCorrectionDimension_Combo.SelectedItem as AreaCorrectionDimensionOption;
            
            if (option == null) return;
            
            if (option.Value == AreaCorrectionDimension.Diameter)
            {
                //Verify the value falls within the legal Diameter range,
                //otherwise cannot set this mode.

                string message = null;
                double? newValue = null;

                // Example: with a minimum diameter of 1 and a current value of 0.5, newValue
                // becomes 1 and the message asks for an increase to 1.
                if (Meter.AreaCorrectionValue < Meter.MinAreaCorrectionDiameter)
                {
                    newValue = Meter.MinAreaCorrectionDiameter;
                    message = String.Format("The current Correction value is too small and must be increased to {0}.", newValue);
                }

                if (Meter.AreaCorrectionValue > Meter.MaxAreaCorrectionDiameter)
                {
                    newValue = Meter.MaxAreaCorrectionDiameter;
                    message = String.Format("The current Correction value is too large and must be decreased to {0}.", newValue);
                }
                    
                if (newValue.HasValue)
                {
                    // Yes writes the clamped value to the meter and to the text box, then falls
                    // through to enable Diameter. No puts the combo back on the non-diameter
                    // option and leaves the meter untouched.
                    bool modifyValue = MessageBox.Show(message + "\n\n" +
                                                       "Press Yes to change the value and enable Diameter mode.\n\n" +
                                                       "Press No to continue with the value and diameter mode UNCHANGED.", "Area Correction Value Not A Legal Diameter", 
                                                       MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                    
                    if (modifyValue)
                    {
                        Meter.AreaCorrectionValue = newValue.Value;
                        AreaCorrectionValue.Text = ValueFormatter.FormatReal(Meter.AreaCorrectionValue);
                    }
                    else
                    {
                        AreaCorrectionDimension_SetValue(false); //don't call the valuechanged callback
                        return;
                    }
                }
            }
                      
            // Sets the flag to true for Diameter and to false for any other option.
            Meter.AreaCorrectionIsDiameter = (option.Value == AreaCorrectionDimension.Diameter);
        }

        /// <summary>
        /// Runs only after AreaCorrectionValue_Validate has accepted the text, so FromUser.Real
        /// receives text that the meter's own validator approved.
        /// </summary>
        private void AreaCorrectionValue_AcceptText(string text)
        {
            if (!MeterIsOpen) return;

            Meter.AreaCorrectionValue = FromUser.Real(text);
        }

        private string AreaCorrectionValue_Validate(string text)
        {
            return Meter.AreaCorrectionValue_Validate(text);
        }

        /// <summary>
        /// The handler is removed before the selection is set and restored afterwards. Without
        /// this, a code-driven selection would write the dimension back to the meter and could
        /// prompt again. The same pattern is used for trigger source, trigger edge, LPEM trigger
        /// and analog output.
        /// </summary>
        private void AreaCorrectionDimension_SetValue(bool isDiameter)
        {
            AreaCorrectionDimension_Combo.SelectionChanged -= AreaCorrectionDimension_SelectionChanged;

            AreaCorrectionDimension_Combo.SelectedItem = AreaCorrectionDimensionOption.GetOption(isDiameter);

            AreaCorrectionDimension_Combo.SelectionChanged += AreaCorrectionDimension_SelectionChanged;
        }
        #endregion

        #region "  Data Acquisition Options"

        #region "    Speedup - SampleRate Calculator"
        /// <summary>
        /// A null IsChecked counts as unchecked; nothing is sent unless a meter is open.
        /// </summary>
        private void Speedup_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null && MeterIsOpen)
            {
                Meter.Speedup_Enabled = (checkbox.IsChecked == true);
            }
        }
        #endregion

        #region "    Smoothing"
        /// <summary>
        /// Same guard and mapping as Speedup: only an explicit true enables smoothing on the meter.
        /// </summary>
        private void Smoothing_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null && MeterIsOpen)
            {
                Meter.SmoothingEnabled = (checkbox.IsChecked == true);
            }
        }
        #endregion

        #region "  Gain Compensation"
        /// <summary>
        /// Enables or disables gain compensation on the open meter; a null check state disables it.
        /// </summary>
        private void GainEnabled_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null && MeterIsOpen)
            {
                Meter.GainCompensation_Enabled = (checkbox.IsChecked == true);
            }
        }

        /// <summary>
        /// Uses the static validator on the Meter type, so it works even when no meter is open.
        /// </summary>
        private string Gain_Validate(string text)
        {
            return PhoenixLibrary.Meter.GainCompensationFactor_Validate(text);
        }

        /// <summary>
        /// Converts the already validated text to a real number and stores it as the compensation
        /// factor.
        /// </summary>
        private void Gain_AcceptText(string text)
        {
            if (!MeterIsOpen) return;

            Meter.GainCompensationFactor = FromUser.Real(text);
        }
        #endregion

        #region "  Decimation"
        /// <summary>
        /// Reads the named DecimationEnabled control rather than the sender.
        /// </summary>
        private void DecimationEnabled_Click(object sender, RoutedEventArgs e)
        {
            if (!MeterIsOpen) return;

            Meter.Decimation_Enabled = (DecimationEnabled.IsChecked == true);
        }

        /// <summary>
        /// Validate.UInt_GZ returns null on success and a message otherwise. Each accepted text
        /// also refreshes the sample-rate estimate, before the value reaches the meter.
        /// </summary>
        private string Decimation_Validate(string text)
        {
            uint value;

            string message = Validate.UInt_GZ(text, out value);

            if (message != null) return message;

            UpdateSampleRateEstimate();

            return null;
        }

        /// <summary>
        /// Writes only when a meter is open and the text converts to a uint, then refreshes the
        /// estimate again using the value now stored in the meter.
        /// </summary>
        private void DecimationRate_AcceptText(string text)
        {
            uint value;

            if (MeterIsOpen && FromUser.UInt32(text, out value))
            {
                Meter.DecimationRate = value;
                UpdateSampleRateEstimate();
            }
        }

        #endregion

        #region "      Pulse Energy Acquisition Window (Hold time)"

        /// <summary>
        /// The inclusive range is 25 to 10000000. For example, 24 returns "Window must be 25 thru
        /// 10000000", while 25 and 10000000 return null.
        /// </summary>
        private string PulseEnergyWindow_Validate(string text)
        {
            uint window;
            string msg = Validate.UInt_GZ(text, out window);
            if (msg != null) return msg;
            else if (window >= 25 && window <= 10000000) return null;
            else return string.Format("Window must be {0} thru {1}", 25, 10000000);
        }

        /// <summary>
        /// The trace and the change notification both read MeasurementWindow back from the meter,
        /// so they report the value the meter holds, alongside the raw text.
        /// </summary>
        private void PulseEnergyWindow_AcceptText(string text)
        {
            if (MeterIsOpen)
            {
                Meter.MeasurementWindow = FromUser.Uint(text);
                Trace("Setting Window: {0} ({1})", Meter.MeasurementWindow, text);
                OnTriggerSettingsChanged(null, Meter.MeasurementWindow);
            }
        }
        #endregion


        #region "  TriggerLevel"

        /// <summary>
        /// Reloads the levels from the meter before refreshing, so the display shows the device's
        /// values and not cached ones.
        /// </summary>
        void UpdateTriggerLevel()
        {
            Meter.ReloadTriggerLevels();
            RefreshTriggerLevels();
        }

        /// <summary>
        /// A number-format change only re-renders the values already held; nothing is read from the
        /// meter.
        /// </summary>
        void NumberFormatMenu_Clicked(object sender, RoutedEventArgs e)
        {
            RefreshTriggerLevels();
        }

        /// <summary>
        /// Shows the current level and percent, then fills both tooltips from one table of limits.
        /// The maxima go through the FormatAndScale variants, which may force scientific format;
        /// the minima use plain formatting and never change the format flags.
        /// </summary>
        void RefreshTriggerLevels()
        {
            TriggerLevelValue_TextBox.SetText(FormatAndScaleTriggerLevel(Meter.TriggerLevel));

            TriggerLevelPercent_TextBox.SetText(FormatAndScaleTriggerPercent(Meter.TriggerLevelPercent));

            var table = new Dictionary<string, string>
            {
                { "maxlevel",   FormatAndScaleTriggerLevel(Meter.TriggerLevelMaximum) },
                { "minlevel",   FormatTriggerLevel(Meter.TriggerLevelMinimum) },
                { "maxpercent", FormatAndScaleTriggerPercent(Meter.TriggerLevelPercentMaximum) },
                { "minpercent", FormatTriggerPercent(Meter.TriggerLevelPercentMinimum) }
            };

            (TriggerLevelValue_TextBox.ToolTip as FlowDocumentScrollViewer).UpdateFlowDocument(table);
            (TriggerLevelPercent_TextBox.ToolTip as FlowDocumentScrollViewer).UpdateFlowDocument(table);
        }

        /// <summary>
        /// A non-zero magnitude smaller than ValueFormatter.SmallestNonZero() would show as zero in
        /// fixed format. Such a value forces scientific and disables the fixed choice. For example,
        /// -1e-9 gives v = 1e-9, which is non-zero, so if it is below that limit scientific is
        /// forced. Zero or a larger value only re-enables fixed and keeps whichever format is
        /// checked.
        /// </summary>
        string FormatAndScaleTriggerLevel(double value)
        {
            double v = Math.Abs(value);

            if ((v > 0) && (v < ValueFormatter.SmallestNonZero()))
            {
                MainViewModel.TriggerLevelFormatScientific_IsChecked = true;
                MainViewModel.TriggerLevelFormatFixed_IsEnabled = false;
            }
            else
            {
                MainViewModel.TriggerLevelFormatFixed_IsEnabled = true;
            }

            return FormatTriggerLevel(value);
        }

        /// <summary>
        /// Formats according to the trigger-level flag alone, without changing it.
        /// </summary>
        string FormatTriggerLevel(double value)
        {
            if (MainViewModel.TriggerLevelFormatScientific_IsChecked)
                return ValueFormatter.FormatScientific(value);
            else
                return ValueFormatter.FormatReal(value);
        }

        /// <summary>
        /// Same rule as FormatAndScaleTriggerLevel, but with the separate percent flags, so the
        /// percent format can differ from the level format.
        /// </summary>
        string FormatAndScaleTriggerPercent(double value)
        {
            double v = Math.Abs(value);

            if ((v > 0) && (v < ValueFormatter.SmallestNonZero()))
            {
                MainViewModel.TriggerPercentFormatScientific_IsChecked = true;
                MainViewModel.TriggerPercentFormatFixed_IsEnabled = false;
            }
            else
            {
                MainViewModel.TriggerPercentFormatFixed_IsEnabled = true;
            }

            return FormatTriggerPercent(value);
        }

        /// <summary>
        /// Formats according to the trigger-percent flag alone, without changing it.
        /// </summary>
        string FormatTriggerPercent(double value)
        {
            if (MainViewModel.TriggerPercentFormatScientific_IsChecked)
                return ValueFormatter.FormatScientific(value);
            else
                return ValueFormatter.FormatReal(value);
        }

        /// <summary>
        /// Pyro sensors are labelled in joules and all others in watts; the label is updated only
        /// if it exists.
        /// </summary>
        private void UpdateTriggerLevelUnits()
        {
            var units = (Meter.Sensor_IsPyro ? Units.Joules : Units.Watts);

            if (TriggerLevelUnits != null)
                TriggerLevelUnits.Content = units.ShortName + units.Modifier;
        }

        /// <summary>
        /// Writes the level, redisplays what the meter now reports (including limits), then
        /// notifies with the meter's stored level.
        /// </summary>
        void TriggerLevelValue_AcceptText(string text)
        {
            if (!MeterIsOpen) return;

            Meter.TriggerLevel = FromUser.Real(text);
            RefreshTriggerLevels();
            OnTriggerSettingsChanged(null, Meter.TriggerLevel);
        }

        private string TriggerLevelValue_Validate(string text)
        {
            return Meter.TriggerLevel_Validate(text);
        }

        /// <summary>
        /// After a percent change the notification carries Meter.TriggerLevel, the absolute level,
        /// just as the level handler does.
        /// </summary>
        void TriggerLevelPercentValue_AcceptText(string text)
        {
            if (!MeterIsOpen) return;

            Meter.TriggerLevelPercent = FromUser.Real(text);
            RefreshTriggerLevels();
            OnTriggerSettingsChanged(null, Meter.TriggerLevel);
        }

        private string TriggerLevelPercent_Validate(string text)
        {
            return Meter.TriggerLevelPercent_Validate(text);
        }
        #endregion


        #region "  Trigger Source"

        /// <summary>
        /// Maps the enum to its option object, then selects it without raising SelectionChanged.
        /// </summary>
        private void TriggerSource_SetValue(TriggerSource value)
        {
            var option = TriggerSourceOption.GetOption(value);
            TriggerSource_SetValue(option);
        }

        void TriggerSource_SetValue(TriggerSourceOption value)
        {
            TriggerSource_Combo.SelectionChanged -= TriggerSource_SelectionChanged;

            TriggerSource_Combo.SelectedItem = value;

            TriggerSource_Combo.SelectionChanged += TriggerSource_SelectionChanged;
        }

        /// <summary>
        /// Writes the source to the meter, then updates which trigger controls are enabled for that
        /// source.
        /// </summary>
        void TriggerSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!MeterIsOpen) return;

            var option = TriggerSource_Combo.SelectedItem as TriggerSourceOption;

            if (option == null) return;

            Meter.TriggerSource = option.Value;

            UpdateTriggerEnablement();
        }
        #endregion

        #region "  Trigger Edge"

        private void TriggerEdge_SetValue(PhoenixLibrary.TriggerSlope value)
        {
            TriggerSlopeOption option = TriggerSlopeOption.GetOption(value);
            TriggerEdge_SetValue(option);
        }

        void TriggerEdge_SetValue(TriggerSlopeOption value)
        {
            TriggerEdge_Combo.SelectionChanged -= TriggerEdge_SelectionChanged;

            TriggerEdge_Combo.SelectedItem = value;

            TriggerEdge_Combo.SelectionChanged += TriggerEdge_SelectionChanged;
        }

        /// <summary>
        /// Ignored when no meter is open or when the selection is not a TriggerSlopeOption.
        /// </summary>
        void TriggerEdge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!MeterIsOpen) return;

            var option = TriggerEdge_Combo.SelectedItem as TriggerSlopeOption;

            if (option == null) return;

            Meter.TriggerSlope = option.Value;
        }
        #endregion

        #region "  Trigger Delay"

        /// <summary>
        /// Converts the validated text to a uint delay and sends it only while a meter is open.
        /// </summary>
        void TriggerDelay_AcceptText(string text)
        {
            if (MeterIsOpen)
                Meter.TriggerDelay = FromUser.Uint(text);
        }

        /// <summary>
        /// Delegates to Validate.UInt32 with 1000u as its second argument.
        /// </summary>
        private string TriggerDelay_Validate(string text)
        {
            return Validate.UInt32(text, 1000u);
        }

        #endregion

        #region "  Lo Range Trigger Level"

        private void LPEM_Trigger_SetValue(TriggerLevel_LPEM value)
        {
            var option = LPEM_TriggerLevelOption.GetOption(value);
            LPEM_Trigger_SetValue(option);
        }

        void LPEM_Trigger_SetValue(LPEM_TriggerLevelOption value)
        {
            LPEM_Trigger_Combo.SelectionChanged -= LPEM_Trigger_SelectionChanged;
            LPEM_Trigger_Combo.SelectedItem = value;
            LPEM_Trigger_Combo.SelectionChanged += LPEM_Trigger_SelectionChanged;
        }

        /// <summary>
        /// The selection is read before the guard, but nothing is written unless a meter is open
        /// and the item is an LPEM_TriggerLevelOption.
        /// </summary>
        void LPEM_Trigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LPEM_TriggerLevelOption option = LPEM_Trigger_Combo.SelectedItem as LPEM_TriggerLevelOption;

            if (!MeterIsOpen || option == null) return;

            Meter.TriggerLevel_LPEM = option.Value;
        }

        #endregion
        #endregion

        #region "  View Measurement, Statistics and Graphics Panels"

        /// <summary>
        /// The ribbon checkboxes and the application-menu items below call the same three
        /// visibility methods; a null check state counts as hidden.
        /// </summary>
        private void MeasurementsVisible_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as RibbonCheckBox;

            if (checkBox != null) MeasurementsVisibility(checkBox.IsChecked == true);
        }
        private void GraphicsVisible_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as RibbonCheckBox;

            if (checkBox != null) GraphicsVisibility(checkBox.IsChecked == true);
        }
        private void StatisticsVisible_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as RibbonCheckBox;

            if (checkBox != null) StatisticsVisibility(checkBox.IsChecked == true);
        }


        /// <summary>
        /// Menu items pass their IsChecked directly; it is a plain bool here, unlike the checkbox's
        /// nullable state.
        /// </summary>
        private void View_Measurement_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as RibbonApplicationMenuItem;

            if (menuItem != null) MeasurementsVisibility(menuItem.IsChecked);
        }
        private void View_Graphics_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as RibbonApplicationMenuItem;

            if (menuItem != null) GraphicsVisibility(menuItem.IsChecked);
        }
        private void View_Statistics_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as RibbonApplicationMenuItem;

            if (menuItem != null) StatisticsVisibility(menuItem.IsChecked);
        }
        #endregion

        #region "  View Gridlines/Gridsliders"
        /// <summary>
        /// Toggles grid lines on the main grid to match the menu item's check state.
        /// </summary>
        private void View_GridSliders_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as RibbonApplicationMenuItem;

            if (sender != null) MainGrid.ShowGridLines = menuItem.IsChecked;
        }
        #endregion

        #region "  View MeterInfo Panel"

        /// <summary>
        /// Reloads the details from PhoenixMeter before showing, so a reopened panel displays
        /// current data.
        /// </summary>
        private void ShowSystemInfo()
        {
            DetailsWindow.ReloadDetails(PhoenixMeter);
            DetailsWindow.Show();
        }

        /// <summary>
        /// Hides the window instead of closing it, so the same instance can be shown again.
        /// </summary>
        private void HideSystemInfo()
        {
            DetailsWindow.Hide();
        }

        private void SystemInfoMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            ShowSystemInfo();
        }

        private void SystemInfoMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            HideSystemInfo();
        }

        #endregion

        #region "  View Error Log"

        /// <summary>
        /// The error-log window is shown and hidden, never recreated, and keeps its content between
        /// views.
        /// </summary>
        private void ShowErrorLog()
        {
            ErrorLogWindow.Show();
        }

        private void HideErrorLog()
        {
            ErrorLogWindow.Hide();
        }

        private void ErrorLogMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            ShowErrorLog();
        }

        private void ErrorLogMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            HideErrorLog();
        }

        #endregion

        #region "  View Transcript"

        /// <summary>
        /// The transcript window follows the same show and hide pattern as the error log.
        /// </summary>
        private void ShowTranscript()
        {
            TraceWindow.Show();
        }

        private void HideTranscript()
        {
            TraceWindow.Hide();
        }

        private void TranscriptMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            ShowTranscript();
        }

        private void TranscriptMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            HideTranscript();
        }

        #endregion

        #region "  View Window Overrides"

        /// <summary>
        /// Sets both the checkbox and the menu item from the window's actual visibility. This keeps
        /// the ribbon in step when the window is shown or hidden by other means.
        /// </summary>
        void SystemInfo_VisibilityChanged(object uiElement, DependencyPropertyChangedEventArgs args)
        {
            SystemInfoVisible_Checkbox.IsChecked = SystemInfoMenuItem.IsChecked = ((UIElement)uiElement).IsVisible;
        }

        /// <summary>
        /// Mirrors the error-log window's visibility into its checkbox and menu item.
        /// </summary>
        void ErrorLog_VisibilityChanged(object uiElement, DependencyPropertyChangedEventArgs args)
        {
            ErrorsVisible_Checkbox.IsChecked = ErrorLogMenuItem.IsChecked = ((UIElement)uiElement).IsVisible;
        }

        /// <summary>
        /// Mirrors the transcript window's visibility into its checkbox and its IoLogMenuItem.
        /// </summary>
        void IoTranscript_VisibilityChanged(object uiElement, DependencyPropertyChangedEventArgs args)
        {
            TranscriptVisible_Checkbox.IsChecked = IoLogMenuItem.IsChecked = ((UIElement)uiElement).IsVisible;
        }
        #endregion

        #region "  View Number Resolution"
        /// <summary>
        /// Sets the global ValueFormatter resolution, which does not depend on a meter being open,
        /// then notifies listeners with the chosen option.
        /// </summary>
        private void NumberResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var option = NumberResolution_Combo.SelectedItem as NumberResolutionOption;

            if (option == null) return;

            ValueFormatter.Resolution = option.Value;

            OnNumberResolutionChanged(sender, null, option);
        }
        #endregion

        #region "  Configuration"

        #region "    AnalogOut Gate"

        /// <summary>
        /// Does nothing for a null option or when no meter is open.
        /// </summary>
        private void AnalogOut_ChangeSetting(AnalogOutputLevelOption option)
        {
            if (option == null || !MeterIsOpen) return;

            Meter.AnalogOutputLevel = option.Value;
        }

        private void AnalogOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AnalogOut_ChangeSetting(AnalogOut_Combo.SelectedItem as AnalogOutputLevelOption);
        }

        /// <summary>
        /// Selects the option for the meter's level while the handler is detached, so the level is
        /// not sent back to the meter.
        /// </summary>
        public void AnalogOut_SetValue(AnalogOutputLevel value)
        {
            AnalogOut_Combo.SelectionChanged -= AnalogOut_SelectionChanged;

            AnalogOut_Combo.SelectedItem = AnalogOutputLevelOption.GetOption(value);

            AnalogOut_Combo.SelectionChanged += AnalogOut_SelectionChanged;
        }

        #endregion

        #region "    MeasurementChoice"

        /// <summary>
        /// Only the measurement panel is updated; nothing is written to the meter.
        /// </summary>
        private void MeasurementChoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var option = MeasurementChoice_Combo.SelectedItem as MeasurementChoiceOption;
            if (option != null)
                MeasurementPanel.SetMeasurementChoice(option.Value);
        }

        /// <summary>
        /// The panel is set first. Setting the combo afterwards raises SelectionChanged, because
        /// its handler is not detached, and that sets the panel again to the same choice.
        /// </summary>
        public void MeasurementChoice_SetSelection(MeasurementChoice measurementChoice)
        {
            MeasurementPanel.SetMeasurementChoice(measurementChoice);
            MeasurementChoice_Combo.SelectedItem = MeasurementChoiceOption.GetOption(measurementChoice);
        }
        #endregion

        #region "      Update Button Behavior"

        /// <summary>
        /// Turns the polling thread's continuous update on or off; it does not require an open
        /// meter.
        /// </summary>
        void ContinuousUpdate_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null)
                PollingThread.Update_Enabled = (checkbox.IsChecked == true);
        }

        /// <summary>
        /// Turning polling off disables the continuous-update checkbox without changing its check
        /// state or the thread's Update_Enabled flag.
        /// </summary>
        private void MeterPolling_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null)
            {
                PollingThread.Polling_Enabled = checkbox.IsChecked == true;
                ContinuousUpdateCheckBox.IsEnabled = checkbox.IsChecked == true;
            }
        }

        /// <summary>
        /// Stores the choice in StopOnMissingSamples; a null check state counts as false.
        /// </summary>
        void StopOnMissingSamples_Checkbox_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as RibbonCheckBox;

            if (checkbox != null)
                StopOnMissingSamples = (checkbox.IsChecked == true);
        }
        #endregion
        #endregion
    }
}
