/*
 * Connects the main window to a meter on a serial port and keeps the ribbon controls in step with
 * it. OpenMeterPort and CloseMeterPort drive the lifecycle, and USB removal, USB arrival and
 * system power events can close, flag or pause the connection. Meter status and polling callbacks
 * are passed to the UI thread through the Dispatcher. Most setters detach a combo's
 * SelectionChanged handler while they change its selection, so only user picks write back to the
 * meter. Shared state includes CurrentPortProperties, the one-shot IgnoreNextMeterDisconnect flag,
 * and SurpriseDisconnectWindow, which is guarded by SurpriseLock.
 */
using System;
using System.Windows.Controls;
using PhoenixControlLibrary;
using SharedLibrary;
using SharedLibrary.Dbt;
using System.Windows;
using System.Collections.Generic;
using PhoenixLibrary;
using System.Windows.Controls.Ribbon;
using System.Linq;
using System.IO.Ports;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PhoenixConnection
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, ILocationAndSize
    {
        /// <summary>
        /// Both arrival and removal restart the stopwatch and bump a counter that the disconnect
        /// window shows. Connection state changes only when the device path matches the hardware of
        /// the open port.
        /// </summary>
        private void Surprise_Notification(Dbt.EventType type, string devicePath)
        {
            switch (type)
            {
                case Dbt.EventType.Arrival:
                    SurpriseStopwatch.Restart();
                    SurpriseAttachCount++;
                    // A returning device only sets a flag here; the port is reopened separately
                    // through ReConnectMeter.
                    if (CurrentPortProperties != null && CurrentPortProperties.SameHardwareId(devicePath))
                    {
                        CurrentPortReconnected = true;
                    }
                    break;
                case Dbt.EventType.RemoveComplete:
                    SurpriseStopwatch.Restart();
                    SurpriseRemoveCount++;
                    // if current usb com port hardware was seen removed
                    if (CurrentPortProperties != null && CurrentPortProperties.SameHardwareId(devicePath))
                    {
                        // Removal of the current port's hardware hides error-log popups until
                        // CloseSurpriseWindow turns them back on. The port is closed with the
                        // disconnect message suppressed, and the window opens before the retry
                        // timer starts.
                        CurrentPortReconnected = false;
                        ErrorLogWindow.ShowWhenTextAdded = false;
                        // This is sampled before the port closes, and the window is told to offer
                        // a restart only when AutoRestart is also set.
                        bool wasRunning = Meter.IsRunning;
                        CloseMeterPortNoMessage();
                        OpenSurpriseWindow(wasRunning && AutoRestart);
                        SurpriseTimer.Start();
                    }
                    break;
            }
        }
        /// <summary>
        /// Tries a silent reopen on the remembered port name. If it fails, nothing changes and the
        /// timer keeps running. If it succeeds, the timer stops, acquisition restarts only when
        /// AutoRestart is on and the window still asks for a restart, and then the window closes.
        /// </summary>
        public void ReConnectMeter()
        {
            if (CurrentPortProperties != null && TryOpenMeterPort(CurrentPortProperties.PortName) == true)
            {
                SurpriseTimer.Stop();
                if (AutoRestart && SurpriseDisconnectWindow != null && SurpriseDisconnectWindow.Restart)
                {
                    Start();
                }
                CloseSurpriseWindow();
            }
        }
        /// <summary>
        /// The lock plus the null check keep a single window open, so repeated removals while it is
        /// showing are ignored. CurrentPortProperties must be set, and the removal path checks that
        /// before calling.
        /// </summary>
        public void OpenSurpriseWindow(bool WasRunning)
        {
            lock (SurpriseLock)
            {
                if (SurpriseDisconnectWindow == null)
                {
                    SurpriseDisconnectWindow = new SurpriseDisconnectWindow(CurrentPortProperties.PortName, WasRunning);
                    SurpriseDisconnectWindow.Show();
                    // Gives the window its starting stopwatch and all three counters right after
                    // it appears.
                    SurpriseDisconnectWindow.Update(SurpriseStopwatch, SurpriseRemoveCount, SurpriseAttachCount, SurpriseReopenCount);
                }
            }
        }
        public void CloseSurpriseWindow()
        {
            // The window must be open here. Clearing the reference under the same lock lets the
            // next removal open a new window.
            SurpriseTimer.Stop();
            lock (SurpriseLock)
            {
                SurpriseDisconnectWindow.Close();
                SurpriseDisconnectWindow = null;
            }
            ErrorLogWindow.ShowWhenTextAdded = true;
        }
        /// <summary>
        /// On Suspend the start time is recorded and the polling thread is paused. On Resume the
        /// sleep length is worked out, polling resumes and a message is logged.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            string text;
            switch (e.Mode)
            {
                // The OS is resuming operation.
                case PowerModes.Resume:
                    SystemSleepStop = DateTime.Now;
                    TimeSpan span = SystemSleepStop - SystemSleepStart;
                    // Hours is only the hour part of the span. A 90-minute sleep has Hours 1 and
                    // reads "1.50 hours", while a 45-minute sleep has Hours 0 and reads "45.00
                    // minutes".
                    if (span.Hours > 0)
                        text = string.Format("Windows entered power-save mode at {0}.\nPower was resumed after {1:F2} {2}", SystemSleepStart.ToShortTimeString(), span.TotalHours, "hours");
                    else
                        text = string.Format("Windows entered power-save mode at {0}.\nPower was resumed after {1:F2} {2}", SystemSleepStart.ToShortTimeString(), span.TotalMinutes, "minutes");
                    PollingThread.Resume();
                    // Invoke is synchronous, so the power-event thread waits until the message has
                    // been logged on the UI thread.
                    Dispatcher.Invoke(new Action<string>(AnnounceSuspension), text);
                    break;

                // The OS is suspending operation.
                case PowerModes.Suspend:
                    SystemSleepStart = DateTime.Now;
                    PollingThread.Suspend();
                    break;
            }
        }
        private void AnnounceSuspension(string message)
        {
            ErrorLogger.ReportError("Power Event: {0}", message);
        }
        protected void DetachBuffer()
        {
            // The trend data source is cleared before its buffer reference is dropped.
            TrendPanel.ClearDatasource();
            TrendPanel.AttachCaptureBuffer(null);
        }
        /// <summary>
        /// Hands the same CaptureBuffer to the trend, statistics, histogram and stability panels,
        /// to the view model and to the timestamper, so all of them read one sample set.
        /// </summary>
        protected void AttachCaptureBuffer()
        {
            TrendPanel.AttachCaptureBuffer(CaptureBuffer);
            MainViewModel.Update(CaptureBuffer);
            StatisticsPanel.AttachCaptureBuffer(CaptureBuffer);
            HistogramPanel.AttachCaptureBuffer(CaptureBuffer);
            StabilityPanel.AttachCaptureBuffer(CaptureBuffer);
            Timestamper.SetSamplePeriod(CaptureBuffer);
        }
        protected void AttachPreviewBuffer()
        {
            // Times how long the trend panel takes to take the preview buffer.
            Stopwatch watch = Stopwatch.StartNew();
            TrendPanel.AttachPreviewBuffer(PreviewBuffer);
            double seconds = watch.Elapsed.TotalSeconds;
            // An attach slower than the current period, but no slower than 5 s, stretches the
            // period to 110% of the measured time and shows it. For example, a period of 0.5 with
            // an attach of 0.8 s becomes 0.88. An attach over 5 s leaves the period as it was.
            if (seconds > PreviewBufferController.Period && seconds <= 5.0)
            {
                PreviewBufferController.Period = seconds * 1.1;
                PreviewBufferPeriod_TextBox.Text = PreviewBufferController.Period.ToString();
            }
        }

        private void Invoke_PollingMeasurementUpdate(PollingData pollingData)
        {
            // BeginInvoke queues the update, so the polling thread does not wait for the UI.
            Dispatcher.BeginInvoke(new Action<PollingData>(PollingMeasurementUpdate), pollingData);
        }

        /// <summary>
        /// Meter status arrives off the UI thread. SensorsAttached uses the blocking Invoke, so the
        /// caller waits until controls and buffers are rebuilt for the new sensor. The other
        /// statuses are queued, and any status not listed is ignored.
        /// </summary>
        private void Invoke_MeterStatusChanged(object sender, MeterStatus status)
        {
            switch (status)
            {
                case MeterStatus.Disconnected:
                    Dispatcher.BeginInvoke(new Action(DisconnectMeter));
                    break;

                case MeterStatus.SystemFault:
                    Dispatcher.BeginInvoke(new Action(UpdatePrimaryStatus));
                    break;

                case MeterStatus.SensorsAttached:
                    Dispatcher.Invoke(new Action(ConnectNewSensor));
                    break;

                case MeterStatus.SensorsRemoved:
                    Dispatcher.BeginInvoke(new Action(RemoveOldSensor));
                    break;

                case MeterStatus.FaultDetected:
                    Dispatcher.BeginInvoke(new Action(SystemFaultDetected));
                    break;
            }
        }
        private void SystemFaultDetected()
        {
            SystemFaultBits faults = Meter.SystemFaults;
            // The overtemp indicator is updated on every fault report, whether the bit is set or
            // clear.
            SetOvertempStatus((faults & SystemFaultBits.OpticsOvertemp) != 0);
            // The modal fault dialog appears only when some bit outside the 0x103 mask is set.
            if ((faults & ~(SystemFaultBits)0x103) != 0)                // if any other fault bits
            {
                var win = new AnnounceFaultsWindow(faults);
                win.ShowDialog();
            }
        }
        /// <summary>
        /// Opens without any message box, and reports success as whether PhoenixMeter is open after
        /// the attempt.
        /// </summary>
        public bool TryOpenMeterPort(string portName)
        {
            OpenMeterPort(portName, silent: true);
            return PhoenixMeter.IsOpen;
        }
        /// <summary>
        /// An exception in the first block is shown unless silent is set, and the port is closed.
        /// Obsolete hardware or firmware shows the upgrade dialog, closes the meter and returns
        /// without raising OnMeterChanged. Otherwise the port details are recorded, settings load
        /// if a sensor is present, buffers attach and the controls refresh. Listeners are told
        /// last.
        /// </summary>
        public void OpenMeterPort(string portName, bool silent = false)
        {
            try
            {
                PhoenixMeter.Open(new Channel_SerialPort(portName));
                if (Meter.ObsoleteHardwareOrFirmware())
                {
                    AnnounceObsoleteHardwareOrFirmware();
                    Meter.Close();
                    return;
                }
                else
                {
                    // Remembers the port name, and this happens only on a successful open.
                    PortManager.SelectedPortName = portName;
                    // These are the properties that Surprise_Notification matches against device
                    // paths. They are set only after a successful open.
                    CurrentPortProperties = Win32Wrapper.GetUsbComPortProperties(portName);
                    // Shows, for example, "COM3: type #serial", made from the port name, system
                    // type and serial number.
                    CurrentMeterDescriptionTextBlock.Text = string.Format("{0}: {1} #{2}", portName, Meter.SystemType, Meter.SerialNumber);
                    if (Meter.HasSensor)
                    {
                        LoadMeterSettings();
                    }
                    AttachCaptureBuffer();
                    UpdatePrimaryStatus();
                    UpdateMeterControls();
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    ShowOpenMeterException(portName, ex);
                }
                // Closing after a failed open resets the controls and raises OnMeterChanged with a
                // null new meter; a meter that did open is closed with no disconnect message.
                if (PhoenixMeter.IsOpen)
                {
                    IgnoreNextMeterDisconnect = true;
                }
                CloseMeterPort();
                return;
            }

            // The separate try means a failure in an OnMeterChanged listener is reported but
            // leaves the meter open. It is reported even when silent, unless
            // SuppressCannotOpenMessage is set.
            try
            {
                OnMeterChanged(null, Meter);
            }
            catch (Exception ex)
            {
                ShowOpenMeterException(portName, ex);
            }
        }

        /// <summary>
        /// Builds the text innermost first. If exception A wraps B and B wraps C, the box reads
        /// "C\nB\nA", and the port name goes in the title.
        /// </summary>
        private void ShowOpenMeterException(string portName, Exception ex)
        {
            if (SuppressCannotOpenMessage)
                return;

            string message = ex.Message;
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                message = ex.Message + "\n" + message;
            }
            MessageBox.Show(message, PhoenixLibrary.Properties.Resources.ErrorOpeningMeterTitle + " " + portName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Order: the port closes, the controls clear, then listeners get the old meter and a null
        /// new meter.
        /// </summary>
        public void CloseMeterPort()
        {
            PhoenixMeter.Close();
            ClearMeterControls();
            OnMeterChanged(Meter, null);
        }
        /// <summary>
        /// Reached through the Disconnected status. Whether the message appears depends on the
        /// one-shot flag.
        /// </summary>
        public void DisconnectMeter()
        {
            CloseMeterPort();
            ShowMeterDisconnected();
        }
        /// <summary>
        /// Sets the flag so the next ShowMeterDisconnected uses it up quietly instead of showing
        /// the box.
        /// </summary>
        public void CloseMeterPortNoMessage()
        {
            IgnoreNextMeterDisconnect = true;
            CloseMeterPort();
        }
        /// <summary>
        /// A one-shot flag. CloseMeterPortNoMessage and a failed open that left the meter open set
        /// it, and the first ShowMeterDisconnected clears it.
        /// </summary>
        public bool IgnoreNextMeterDisconnect
        {
            get;
            protected set;
        }
        private void ShowMeterDisconnected()
        {
            // The flag is cleared when used, so only one disconnect is skipped per setting.
            if (IgnoreNextMeterDisconnect)
            {
                IgnoreNextMeterDisconnect = false;
            }
            else
            {
                MessageBox.Show(PhoenixLibrary.Properties.Resources.MeterDisconnectedMessage, PhoenixLibrary.Properties.Resources.MeterDisconnectedTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public void AnnounceObsoleteHardwareOrFirmware()
        {
            // Modal, so the caller continues, and closes the meter, only after the dialog is
            // dismissed.
            FirmwareUpgradeWindow win = new FirmwareUpgradeWindow(Meter);
            win.ShowDialog();
        }

        #region Sensor Remove/Insert
        [DoesIo]
        protected void RemoveOldSensor()
        {
            // Settings are saved first, while the sensor's values can still be read, and the
            // controls refresh after.
            SaveMeterSettings();
            UpdateSensorControls();
        }

        [DoesIo]
        protected void ConnectNewSensor()
        {
            // Order matters: the combos are rebuilt from the new sensor, its settings load,
            // buffers reinitialise, and only then do the controls refresh.
            InitializeOperatingModeCombo();
            InitializeRangeCombo();
            InitializeSpeedControls();
            LoadMeterSettings();
            PhoenixMeter.InitializeBuffers();
            UpdateMeterControls();
        }
        #endregion

        private void RibbonPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching ribbon tabs drops editor focus and cancels any pending wavelength edit.
            // The ribbon's combos raise SelectionChanged too, as the user types in them.
            if (e.OriginalSource != RibbonPanel) return;
            TextBoxEditor.ClearFocus();
            ComboBoxEditor.ClearFocus();
            WavelengthCombo_CancelPending();
        }

        #region Operating Mode
        [DoesIo]
        private void InitializeOperatingModeCombo()
        {
            // The options come from the sensor. If the meter's current mode is not one of them,
            // the meter is forced to the default and the change is traced. With no meter or no
            // sensor, the combo just shows the default.
            OperatingModeOption.Options = OperatingModeOption.SensorOptions(Meter);
            OperatingMode_Combo.ItemsSource = OperatingModeOption.Options;
            OperatingModeOption selected = null;
            if (MeterIsOpen && Meter.HasSensor)
            {
                selected = OperatingModeOption.GetOption(Meter.OperatingMode);
                if (selected == null)
                {
                    selected = OperatingModeOption.Default;
                    Meter.OperatingMode = selected.Value;
                    Trace("InitOpMode: forcing meter to {0}", Meter.OperatingMode);
                }
                OperatingMode_SetValue(selected);
            }
            else
            {
                OperatingMode_SetValue(OperatingModeOption.Default);
            }
        }
        private void SetPowerMode()
        {
            // OperatingMode_SetValue already applies the mode through OperatingMode_ChangeValue,
            // and this line applies it once more.
            var mode = OperatingMode.Power;
            OperatingMode_SetValue(mode);
            OperatingMode_ChangeValue(mode);
        }
        [DoesIo]
        private void OperatingMode_SetValue(OperatingMode mode)
        {
            OperatingMode_SetValue(OperatingModeOption.GetOption(mode));
        }
        [DoesIo]
        private void OperatingMode_SetValue(OperatingModeOption newMode)
        {
            // A null or unknown option falls back to the default.
            if (newMode == null)
                newMode = OperatingModeOption.Default;

            // The handler is detached while the selection is set, so a programmatic change is not
            // treated as a user pick. The mode is then applied explicitly.
            OperatingMode_Combo.SelectionChanged -= OperatingMode_SelectionChanged;
            OperatingMode_Combo.SelectedItem = newMode;
            OperatingMode_Combo.SelectionChanged += OperatingMode_SelectionChanged;
            OperatingMode_ChangeValue(newMode.Value);
        }
        [DoesIo]
        private void OperatingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Calls with a null sender are ignored.
            if (sender == null)
                return;

            var selectedOption = OperatingMode_Combo.SelectedItem as OperatingModeOption;
            OperatingMode_ChangeValue(selectedOption);
        }
        [DoesIo]
        private void OperatingMode_ChangeValue(OperatingModeOption newMode)
        {
            if (newMode == null)
                return;

            OperatingMode_ChangeValue(newMode.Value);
        }
        [DoesIo]
        private void OperatingMode_ChangeValue(OperatingMode newMode)
        {
            // Does nothing while closed. Otherwise the units and buffers are rebuilt with the
            // meter's current area correction, the polling mode is refreshed, and the range combo
            // is rebuilt because the range table follows the mode.
            if (!MeterIsOpen)
                return;

            OperatingMode_Set(newMode, Meter.AreaCorrection_Enabled);
            Meter.SetPollingMode();

            InitializeRangeCombo();
        }
        /// <summary>
        /// Low-speed and high-speed units are built separately. Only a Voltage request can make
        /// them differ.
        /// </summary>
        public void OperatingMode_Set(OperatingMode newMode, bool areaCorrection)
        {
            OperatingMode opMode = newMode;
            OperatingMode hsMode = newMode;
            // When trying to set High-Speed Mode, if the current sensor cannot be reset to simple voltage mode, use actual power mode.
            if (opMode == OperatingMode.Voltage)
            {
                hsMode = OperatingMode.Voltage;             // Remember what user requested, but MAY REQUIRE CHANGE below ...
                // Voltage stays Voltage for the low-speed units only when the meter is open, high
                // speed is allowed and the high-speed channel is selected. For example, Voltage on
                // a closed meter gives Power low-speed units and Voltage high-speed units.
                if (!MeterIsOpen || !Meter.HighSpeedAllowed || !Meter.HighSpeedChannel_IsSelected)        // Low-Speed
                {
                    opMode = OperatingMode.Power;		// Stop pretending this is a Voltmeter
                }
            }

            var lowUnits = new Units(opMode, areaCorrection);
            var highUnits = new Units(hsMode, areaCorrection);
            InitializeUnits(lowUnits, highUnits);
            // Buffers are reinitialised after the units change.
            PhoenixMeter.InitializeBuffers();
            // The stored mode is compared with the request rather than the substituted opMode, so
            // a Voltage request is stored as Voltage. The LPEM zeroing runs only on a real change.
            if (OperatingMode != newMode)
            {
                SetOperatingMode(newMode);
                if (MeterIsOpen && Meter.LPEM_Mode_IsSelected)
                {
                    ZeroMeter(false);
                }
            }
            UpdateEnabledControls();
        }

        #endregion

        #region Operating Range
        protected RangeOptions RangeOptions
        {
            get;
            set;
        }
        [ReadOnly]
        protected void InitializeRangeCombo()
        {
            RangeOptions newRangeOptions;
            double value;
            if (Meter.HasSensor)
            {
                Meter.ReloadSelectedChannelAndRange();
                newRangeOptions = new RangeOptions(Meter.RangeTable, new Units(Meter.RangeTablePhysicalUnits, Meter.AreaCorrection_Enabled));
                value = Meter.SelectedRange;
            }
            else
            {
                newRangeOptions = new RangeOptions();
                value = newRangeOptions.Default.Value;
            }
            OperatingRange_Combo.ItemsSource = RangeOptions = newRangeOptions;
            OperatingRange_SetValue(value);
        }

        [NoIo]
        public void OperatingRange_SetValue(double range)
        {
            // Before the first InitializeRangeCombo there are no options, and the call is ignored.
            if (RangeOptions == null)
            {
                return;
            }
            OperatingRange_SetValue(RangeOptions.GetOption(range));
        }

        [NoIo]
        public void OperatingRange_SetValue(RangeOption option)
        {
            // The handler is detached so that this selection does not write the range back to the
            // meter.
            OperatingRange_Combo.SelectionChanged -= OperatingRange_SelectionChanged;
            OperatingRange_Combo.SelectedItem = option;
            OperatingRange_Combo.SelectionChanged += OperatingRange_SelectionChanged;
        }

        [DoesIo]
        private void OperatingRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user picks on an open meter with a valid option reach the meter.
            if (!MeterIsOpen)
                return;

            var option = OperatingRange_Combo.SelectedItem as RangeOption;
            if (option == null)
               return;

            SelectedRangeOption = option;
        }
        /// <summary>
        /// The getter reads the combo. The setter selects the option silently and then writes its
        /// value to the meter, so value must not be null.
        /// </summary>
        public RangeOption SelectedRangeOption
        {
            [NoIo]
            get { return (RangeOption)OperatingRange_Combo.SelectedItem; }
            [DoesIo]
            set
            {
                OperatingRange_SetValue(value);
                ChangeSelectedRange(value.Value);
            }
        }
        public void ChangeSelectedRange(double value)
        {
            // The old range is captured before the write so OnRangeChanged gets both values.
            // Trigger level and ambient offset are recomputed for the new range before listeners
            // are told.
            double rangeOld = Meter.SelectedRange;
            Meter.SelectedRange = value;
            UpdateTriggerLevel();
            UpdateAmbientOffset();
            OnRangeChanged(Meter, rangeOld, value);
        }

        public void DisallowAutoRange()
        {
            // An auto-range selection is replaced by the largest range option, and then the combo
            // is rebuilt from the meter.
            if (MeterIsOpen && Meter.AutoRangeSelected)
            {
                SelectedRangeOption = RangeOptions.MaxRange;
            }
            InitializeRangeCombo();
        }

        public void AllowAutoRange()
        {
            InitializeRangeCombo();
        }
        #endregion

        #region High Speed/Low Speed
        private void SetHighspeedMode()
        {
            // Ticks the checkbox through the view model and runs the click handler directly, so
            // the change follows the same path as a user click. Nothing happens when the meter is
            // closed or already on high speed.
            if (MeterIsOpen && !Meter.HighSpeedChannel_IsSelected)
            {
                MainViewModel.HighSpeedMode_Checkbox_IsChecked = true;
                HighSpeedMode_Click(HighSpeedMode_Checkbox, null);
            }
        }
        private void HighSpeedMode_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as RibbonCheckBox;
            if (cb == null)
                return;

            Trace("HighSpeedMode_Click: {0}", cb.IsChecked);
            // IsChecked is nullable, and null counts as low speed.
            bool highspeed = cb.IsChecked == true;

            if (MeterIsOpen)
            {
                // Leaving high speed with snapshot mode on needs the user's consent. If the user
                // declines, the checkbox is re-ticked and nothing else changes.
                if (!highspeed && Meter.SnapshotModeEnabled)        // User wants Low-Speed, but snapshot Mode dis enabled
                {
                    if (!ResolveLowSpeedSnapshotModeConflict())     // If user didn't disable snapsnot mode; go back to enabled / keep high-speed
                    {
                        cb.IsChecked = true;
                        return;
                    }
                }
                Meter.HighSpeedChannel_IsSelected = highspeed;
                // Switches to the range the meter keeps for the channel just selected.
                Meter.SelectedRange = highspeed ? Meter.SelectedRange_HighSpeed : Meter.SelectedRange_LowSpeed;
                if (!highspeed)
                {
                    DisallowAutoRange();
                }
            }

            // The combos and enabled states refresh even when no meter is open.
            InitializeOperatingModeCombo();
            InitializeRangeCombo();
            UpdateEnabledControls();
        }

        /// <summary>
        /// Returns true only after the user picks Yes, and by then snapshot mode is already
        /// disabled.
        /// </summary>
        private bool ResolveLowSpeedSnapshotModeConflict()
        {
            MessageBoxResult snapChange = MessageBox.Show(
                "You tried to de-select High-Speed mode while Snapshot mode is enabled.\n\nPress Yes to disable both Snapshot and High-Speed modes.\n\nPress No to continue with both Snapshot and High-Speed modes enabled (NO CHANGE).",
                "Speed vs. Snapshot Mode Conflict",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
                );
            if (snapChange == MessageBoxResult.No)
                return false;                               // User did not disable snapsnot mode; go back to enabled / keep high-speed

            DisableSnapshotMode();                      // Assert; user disabled snapshot mode; set low-speed
            return true;
        }
        #endregion

        #region BufferCapacity / PreTrigger

        private void SetBufferCapacity(uint capacity)
        {
            if (MeterIsOpen)
            {
                // Does nothing while closed. The meter, the text box and, when it is circular, the
                // capture buffer all get the new size. Other buffer types are left unchanged.
                Meter.Capacity = capacity;      // will cause a Meter_CapacityChanged event, which will call BufferCapacity_SetValue()
                BufferCapacity_TextBox.SetText(capacity.ToString());
                CaptureBufferCircular buffer = CaptureBuffer as CaptureBufferCircular;
                if (buffer != null)
                {
                    buffer.SetCapacity(capacity);
                }
            }
        }
        /// <summary>
        /// Returns null when the text is acceptable, otherwise the error text. A capacity equal to
        /// MaximumCapacity passes. On high speed the capacity may not be below PreTrigger: with
        /// PreTrigger 500, 400 fails on high speed but passes on low speed.
        /// </summary>
        private string BufferCapacity_Validate(string text)
        {
            uint capacity;
            string error = Validate.UInt_GZ(text, out capacity);
            if (error != null)
                return error;

            if (capacity > Meter.MaximumCapacity)
                return string.Format("Capacity must be < maximum ({0})", Meter.MaximumCapacity);

            if (Meter.HighSpeedChannel_IsSelected)
                if (capacity < Meter.PreTrigger)
                    return string.Format("Capacity must be > PreTrigger ({0}) for High-Speed", Meter.PreTrigger);

            return null;        // no error
        }
        private void BufferCapacity_AcceptText(string text)
        {
            // Changing the size needs confirmation, and declining restores the previous text. The
            // value is read from the text box rather than the argument.
            if (ClearIfConfirmed("Change buffer size"))
            {
                uint capacity = FromUser.Uint(BufferCapacity_TextBox.Text);
                SetBufferCapacity(capacity);                    // any PreTrigger value will be consumed by new Capacity if less
            } else
            {
                BufferCapacity_TextBox.Revert();
            }
        }
        private void PreTrigger_AcceptText(string value)
        {
            // Assumes PreTrigger_Validate has already accepted the text.
            uint pretrigger = FromUser.Uint(PreTrigger_TextBox.Text);
            Meter.PreTrigger = pretrigger;
        }
        /// <summary>
        /// The value must first fit within MaximumCapacity, then within the current Capacity, and
        /// equality passes. With Capacity 1000, 1000 is accepted and 1001 is rejected.
        /// </summary>
        private string PreTrigger_Validate(string value)
        {
            var error = Validate.UInt32(value, Meter.MaximumCapacity);
            if (error != null)
                return error;

            uint preTrigger;
            FromUser.UInt32(value, out preTrigger);
            if (Meter.Capacity < preTrigger)
                return string.Format("PreTrigger must be < Capacity ({0})", Meter.Capacity);

            return null;
        }
        #endregion

        #region Trigger

        private void ContinuousMode_Click(object sender, RoutedEventArgs e)
        {
            // Writes to the meter only when open, but the enabled controls refresh either way.
            if (MeterIsOpen)
            {
                Meter.ContinuousMode = ContinuousModeCheckBox.IsChecked == true;
            }
            UpdateEnabledControls();
        }

        private void WaitForTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (MeterIsOpen)
            {
                Meter.WaitForTriggerEnabled = WaitForTriggerCheckBox.IsChecked == true;
            }
            UpdateEnabledControls();
        }

        #endregion Trigger

        #region Snapshot Mode
        private void SnapshotModeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Turning the mode on needs the validator's approval. The requirements are then
            // enforced before enabling, because SetSnapshotMode throws when the settings are
            // invalid. An uncheck or a failed check disables the mode and allows auto range again.
            if (MeterIsOpen)
            {
                bool want_enabled = ((sender as CheckBox).IsChecked == true);
                SnapshotValidateWindow snapshotValidator = new SnapshotValidateWindow(Meter);
                if (want_enabled && snapshotValidator.Validate())
                {
                    EnsureSnapshotModeRequirements();
                    SetSnapshotMode(want_enabled);      // Snapshot Mode is ENABLED
                }
                else                                    // Snapshot mode DISABLED
                {
                    SetSnapshotMode(false);
                    AllowAutoRange();
                }
            }
            InitializeOperatingModeCombo();
            UpdateEnabledControls();
        }
        private void SetSnapshotMode(bool enabled)
        {
            if (MeterIsOpen)
            {
                // Enabling with invalid settings throws instead of half-applying.
                if (enabled && !Meter.SnapshotSettingsValid)
                {
                    throw new NotSupportedException("Snapshot Settings Invalid");
                }
                // The chained assignment keeps the checkbox, the view model and the meter in
                // agreement. The meter is written first, in the rightmost assignment.
                SnapshotModeCheckBox.IsChecked = MainViewModel.SnapshotMode_IsEnabled = Meter.SnapshotModeEnabled = enabled;
            }
        }
        private void DisableSnapshotMode()
        {
            SetSnapshotMode(false);
        }

        /// <summary>
        /// Each step runs only when needed: power mode, the high-speed channel, a fixed range, then
        /// capacity capped at the snapshot maximum. For example, capacity 50000 with a maximum of
        /// 20000 is set to 20000.
        /// </summary>
        private void EnsureSnapshotModeRequirements()
        {
            if (Meter.OperatingMode_IsPower == false)
            {
                SetPowerMode();
            }
            if (Meter.HighSpeedChannel_IsSelected == false)
            {
                SetHighspeedMode();
            }
            if (Meter.AutoRangeSelected)
            {
                DisallowAutoRange();
            }
            if (Meter.Capacity > Meter.SnapshotMaxCapacity)
            {
                SetBufferCapacity(Meter.SnapshotMaxCapacity);
            }
        }
        #endregion

        #region Preview Specifications
        /// <summary>
        /// The count must pass the integer check and be no more than 3000: 3000 is accepted and
        /// 3001 is rejected.
        /// </summary>
        private string PreviewCapacity_Validate(string text)
        {
            uint maxCapacity = Meter.Capacity * 99 / 100;
            uint capacity;
            string error = Validate.UInt_GZ(text, out capacity);
            if (error != null)
                return error;

            if (capacity > 3000u)
                return string.Format("Preview Sample Count must be ≤ maximum ({0})", 3000u);

            return null;        // no error
        }

        public void PreviewCapacity_AcceptText(string text)
        {
            uint capacity;
            FromUser.UInt32(text, out capacity);
            // Assumes the validator has passed the text.
            PreviewBufferController.Capacity = capacity;
        }

        /// <summary>
        /// The period is in seconds, the same scale AttachPreviewBuffer compares it with. Anything
        /// below 0.2 is rejected, including values that pass the first check.
        /// </summary>
        private string PreviewPeriod_Validate(string text)
        {
            double period;
            string error = Validate.Real_GZ(text, out period);
            if (error != null)
                return error;

            if (period < 0.2)
                return string.Format("Preview Update Period must be ≥ minimum ({0})", 0.2);

            return null;        // no error
        }

        public void PreviewPeriod_AcceptText(string text)
        {
            double period;
            FromUser.Real(text, out period);
            PreviewBufferController.Period = period;
        }
        #endregion

        #region Wavelength

        /// <summary>
        /// Reload the wavelength choices from the table and select the meter's current wavelength.
        /// </summary>
        [NoChanges]
        public void ReloadWavelengthCombo()
        {
            // With no meter, 0 is passed and the options' own selection decides the shown
            // wavelength.
            var wavelengths = WavelengthsTable.Ordered.ToList();
            uint wavelength = MeterIsOpen ? Meter.WavelengthCorrection : 0u;
            var options = new WavelengthOptions(wavelengths, wavelength);
            // The view model gets the options first, because Wavelength_SetValue looks up options
            // through it.
            MainViewModel.WavelengthOptions = options;
            Wavelength_SetOptions(options);
            wavelength = MeterIsOpen ? Meter.WavelengthCorrection : options.SelectedWavelength.Value;
            Wavelength_SetValue(wavelength);
        }

        /// <summary>
        /// Ignored while a typed edit is pending. Otherwise the pick is written to the meter, and
        /// both combos are then re-synced from the meter's value, so they show what the meter
        /// actually holds.
        /// </summary>
        private void Wavelength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var wlCombo = sender as ComboBox;
            if (wlCombo != null)
            {
                if (e.AddedItems != null)
                {
                    if (!WavelengthCombo_ChangesPending)
                    {
                        var wlItem = wlCombo.SelectedItem as WavelengthOption;
                        if (wlItem != null)
                        {
                            Meter.WavelengthCorrection = wlItem.Value;
                        }
                        Wavelength_SetValue(Meter.WavelengthCorrection);
                    }
                }
            }
        }

        /// <summary>
        /// Both combos share one options list. Each handler is detached during the assignment so
        /// that loading does not write to the meter.
        /// </summary>
        private void Wavelength_SetOptions(IValueOptions options)
        {
            Wavelength_Combo.SelectionChanged -= Wavelength_SelectionChanged;
            Wavelength_Combo.ItemsSource = options;
            Wavelength_Combo.SelectedItem = options.Selected;
            Wavelength_Combo.SelectionChanged += Wavelength_SelectionChanged;

            QuickWavelengthCombo.SelectionChanged -= Wavelength_SelectionChanged;
            QuickWavelengthCombo.ItemsSource = options;
            QuickWavelengthCombo.SelectedItem = options.Selected;
            QuickWavelengthCombo.SelectionChanged += Wavelength_SelectionChanged;
        }

        [NoChanges]
        private void Wavelength_SetValue(uint wavelength)
        {
            // Both combos get the matching option, and the remove command is enabled only for
            // wavelengths in the table's added set.
            WavelengthOption option = MainViewModel.WavelengthOptions.GetOption(wavelength);
            Wavelength_SetValue(option);
            // switch commands on/off if item in-table or if it can be removed or added
            MainViewModel.RemoveCurrentWavelength_MenuItem_IsEnabled = WavelengthsTable.IsAdded(wavelength);
        }

        [NoChanges]
        private void Wavelength_SetValue(WavelengthOption option)
        {
            Wavelength_SetValue(Wavelength_Combo, option);
            Wavelength_SetValue(QuickWavelengthCombo, option);
        }

        [NoChanges]
        private void Wavelength_SetValue(ComboBox combo, WavelengthOption option)
        {
            combo.SelectionChanged -= Wavelength_SelectionChanged;
            combo.SelectedItem = option;
            combo.SelectionChanged += Wavelength_SelectionChanged;
        }

        private void WavelengthCombo_RemoveCurrent_Click(object sender, RoutedEventArgs e)
        {
            MaybeRemoveCurrentWavelength();
        }

        private void MaybeRemoveCurrentWavelength()
        {
            uint wavelength = Meter.WavelengthCorrection;

            MessageBoxResult result = MessageBox.Show(
                string.Format("Remove current wavelength ({0} nm) from table?", wavelength),
                "Remove Wavelength From Table?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );
            if (result == MessageBoxResult.Yes)
            {
                RemoveWavelength(wavelength);
            }
        }

        /// <summary>
        /// Only added wavelengths are removed. The meter's wavelength is moved to the closest
        /// remaining entry before the reload, so the reload selects a value that exists.
        /// </summary>
        private void RemoveWavelength(uint wavelength)
        {
            if (WavelengthsTable.IsAdded(wavelength))
            {
                WavelengthsTable.Remove(wavelength);
                FixIfCurrentWavelengthIsRemoved();
                ReloadWavelengthCombo();
            }
        }

        private void FixIfCurrentWavelengthIsRemoved()
        {
            // This runs only when the meter's wavelength left the table. For example, if the meter
            // was on a removed entry it moves to the nearest one still listed.
            if (!WavelengthsTable.Contains(Meter.WavelengthCorrection))
            {
                Meter.WavelengthCorrection = WavelengthsTable.FindClosest(Meter.WavelengthCorrection);
            }
        }

        #endregion

        private void WavelengthCombo_EditTable_Click(object sender, RoutedEventArgs e)
        {
            EditWavelengthTable();
        }
    }
}
