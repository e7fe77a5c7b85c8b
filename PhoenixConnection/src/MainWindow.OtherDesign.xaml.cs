/*
 * Runs the ribbon main window of the meter program. The constructor checks for an already running
 * instance and, if there is none, builds the layout; ConnectLayout then wires every control,
 * command and window event to the handlers here. MainWindow_Loaded restores the window, loads
 * preferences and colors, connects the meter objects and starts Initialize_DoWork on a background
 * worker, which sends its UI steps back through the Dispatcher. Paired Validate and AcceptText
 * handlers clamp typed text and then push the number into the meter settings, each gated by an
 * OkayToProcessUserInput flag. Closing and Closed stop capture, save settings and end the process.
 */
namespace PhoenixConnection;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : RibbonWindow, ILocationAndSize
{
	readonly static Version? ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version;
	/// <summary>
	/// Version tag written with the machine config in MainWindow_Closed.
	/// </summary>
	readonly static Version? ConfigVersion = new Version(2, 8, 0, 0);

	public RegistrySupport? UserSettings;

	/// <summary>
	/// Theme for the waveform correction colors. MainWindow_Loaded fills it from the correction
	/// object when it is Void, and otherwise pushes it into that object.
	/// </summary>
	Themes MyUserSettingsThemeById = Themes.Unknown;

	public bool AppIsRunning;
	public bool OpenAccessGranted;

	readonly CurrentUser MyCurrentUser = new CurrentUser();
	readonly CurrentComputer MyComputer = new CurrentComputer();
	readonly CurrentExecutable MyExe = new CurrentExecutable();

	readonly object ControlLockRsrc = new Object();

	bool MainWindowLoaded;

	public PhoenixMeterControl MyMeter;

	/// <summary>
	/// While false, AreaCorrectionValue_Validate leaves typed text untouched and
	/// AreaCorrectionDimension_SelectionChanged ignores combo changes. MainWindow_Loaded sets it to
	/// false and does not set it back to true.
	/// </summary>
	bool AreaCorrection_OkayToProcessUserInput;
	/// <summary>
	/// True when the combo item at index 0 is selected. It picks the clamp range in
	/// AreaCorrectionValue_Validate and whether AreaCorrectionValue_AcceptText converts from square
	/// inches.
	/// </summary>
	bool AreaCorrection_SelectedItemInInchUnits;

	/// <summary>
	/// Clamp limits for typed area values: square inches here, square centimeters in the pair
	/// below, chosen by the selected unit.
	/// </summary>
	const double MinAreaCorrectionInInches = 0.0001;
	const double MaxAreaCorrectionInInches = 19999;

	const double MinAreaCorrectionInCentimeters = 0.01;
	const double MaxAreaCorrectionInCentimeters = 2600.00;

	/// <summary>
	/// Each flag gates the matching Validate handler; while it is false, typed text passes through
	/// unchanged. MainWindow_Loaded sets all of these to true once its setup is done.
	/// </summary>
	bool Gain_OkayToProcessUserInput;
	bool Decimation_OkayToProcessUserInput;
	bool TriggerLevel_OkayToProcessUserInput;
	bool TriggerLevelPercent_OkayToProcessUserInput;
	bool TriggerDelay_OkayToProcessUserInput;
	bool PulseMeasurementWindow_OkayToProcessUserInput;
	bool BufferCapacity_OkayToProcessUserInput;
	bool PreTrigger_OkayToProcessUserInput;
	bool PreviewBufferCapacity_OkayToProcessUserInput;
	bool PreviewBufferPeriod_OkayToProcessUserInput;

	/// <summary>
	/// Initialize MainWindow
	/// </summary>
	public MainWindow()
	{
		// Started before the try block, so it runs even if a later start-up step throws.
		MyLogger.Start();

		try
		{
			// Migrate our Settings and their persistence type
			ApplicationSettingsMigration();

			// Activate Saving Positions of All Windows
			WindowPositionBase.DefaultOwner = this;
			MyWindows.RegisterSaving();

			// Track this app
			MyCourier.Regarding.Visibility = Visibility.Hidden;
			ApplicationTracking.Track("Main", "PhoenixConnection", MyCourier.Regarding, MyG.Preferences.Track.Application);

			// Otherwise we get hung up by a separate Phoenix application already running
			if (!Courier.ApplicationInstanceAlreadyRunning("Coherent", "PhoenixConnection", true, true))
			{
				// Reached only when no other instance is running. InitializeComponent must come
				// before ConnectLayout, because ConnectLayout attaches handlers, including Loaded,
				// to the controls it creates; a second instance therefore never reaches
				// MainWindow_Loaded.
				MyCourier.Power = PowerState.Initializing;
				MyW.Are.Beginning(MyBroker, "PhoenixConnection", "Main", MyStrings.Resources.BeginningAppFunc, Assembly.GetExecutingAssembly().GetName().Version);
				InitializeComponent();
				ConnectLayout();
			}
			else
			{
				// A second instance shuts the application down without building any layout.
				Application.Current.Shutdown();
			}
		}
		catch (Exception MyException)
		{
			// Unknown
		}
	}

	void MainWindow_Loaded(object sender, RoutedEventArgs MyEvtArgs)
	{
		try
		{
			//Intercept an attempt to close the PC
			(MyCourier.Ancestor as Window)!.Closing += MainWindow_Closing;

			// Restore Window Position
			WindowPositionBase.TopLevel = (Window)MyCourier.Ancestor;


			// we have been hinky about dimensioning the window if it goes off screen
			WindowPositioning<MainWindow> NewPosition = new(this);
			// A user-preferred placement is turned into a position-only placement before
			// restoring. The size is then set separately from the saved FormSize.
			if (WindowPositions.Values.Prefer == WindowValues.Preference.User)
			{
				WindowPositions.Values.Prefer = WindowValues.Preference.Position;
			}
			NewPosition.RestorePosition();

			// Restore Window Size
			this.Width = WindowPositions.Values.FormSize.Width;
			this.Height = WindowPositions.Values.FormSize.Height;

			InitializeBroker();
			InitializeImageDictionary();

			// Load Global Preferences
			MyG!.Load();

			// we dont know what colorscheme until MyG.Load() is done, so we cant call InitializingColorSchemeMessage much earlier
			SetStatus(InitializingColorSchemeMessage);    // Shows same color as next statement


			// Allow Other Controls To Access Color Scheme
			MyScheme.Load(MyW);

			InitializeLocalization();

			SendTo.InitializeUserPanel();


			// The row limit comes from the preferences loaded a few steps earlier, so this must
			// stay after that load.
			MeasurementPanel.SetMaxRows(MyG!.Preferences.Measurement.MaxMeasurementPanelRows, 0);

			OperatingRange_Combo.Items.Clear();

			// Interface With The Meter
			MyDAQ.Rx = new MMFReaderQueuePerSensorType();
			MyDAQ.DataRxBuffer = new DataRxBuffer();
			MyDAQ.Register(MyCourier, typeof(IDaqUserInterface));

			MyMeter = new PhoenixMeterControl(this);
			MyMeter.Register(MyCourier, typeof(IPhoenixMeterUserInterface));

			MyOpMode.Measurement = MyWaveCor.Measurement;

			// AnyMeter is assigned before RecoverLastMode is called, while Analysis, Temperature
			// and Background are attached only after it; keep this order when adding steps.
			MyOpMode.AnyMeter = MyMeter;
			MyOpMode.RecoverLastMode();

			MyOpMode.Analysis = MyWaveCor.Analysis;
			MyOpMode.Temperature = MyWaveCor.Temperature;
			MyOpMode.Background = MyWaveCor.Background;

			// When the field is Void, the correction object's colors are copied into it. Any other
			// value, including the starting value Unknown, is copied the other way.
			if (MyUserSettingsThemeById == Themes.Void)
			{
				MyUserSettingsThemeById = MyWaveCor.WaveformCorrectionColors;
			}
			else
			{
				MyWaveCor.WaveformCorrectionColors = MyUserSettingsThemeById;
			}


			SensorTypeQual.Visibility = Visibility.Visible;


			ScientificNotationNumberFormat.IsChecked = true;
			ScientificNotationNumberFormatPercent.IsChecked = true;

			OperatingRange_Combo.IsEnabled = false;
			// Gain input is held off here and released further down, after the remaining setup
			// steps.
			Gain_OkayToProcessUserInput = false;

			(Application.Current as Application)!.MainWindow = this;
			(Application.Current as Application)!.StartupUri = null;

			// Set Exception Handling And Container
			(Application.Current as Application)!.DispatcherUnhandledException += ExceptionLogger.DispatcherUnhandledException;

			// Do Lengthy Initilization In Background
			BackgroundWorker Initialize = new BackgroundWorker();
			// The rest of start-up runs on a worker thread; its UI steps go back through
			// Dispatcher.Invoke.
			Initialize.DoWork += Initialize_DoWork;
			Initialize.RunWorkerAsync();

			AreaCorrection_OkayToProcessUserInput = false;

			if (AreaCorrectionDimension_Combo.Items[0] is ComboBoxItem InchItem)
			{
				InchItem.Content = MyStrings.Resources.StrInch;
			}

			if (AreaCorrectionDimension_Combo.Items[1] is ComboBoxItem MeterItem)
			{
				MeterItem.Content = MyStrings.Resources.StrMeter;
			}


			// From here on the Validate handlers clamp typed text instead of passing it through.
			// The area correction flag is not among those set here.
			Gain_OkayToProcessUserInput = true;
			Decimation_OkayToProcessUserInput = true;
			TriggerLevel_OkayToProcessUserInput = true;
			TriggerLevelPercent_OkayToProcessUserInput = true;
			TriggerDelay_OkayToProcessUserInput = true;
			PulseMeasurementWindow_OkayToProcessUserInput = true;
			BufferCapacity_OkayToProcessUserInput = true;
			PreTrigger_OkayToProcessUserInput = true;
			PreviewBufferCapacity_OkayToProcessUserInput = true;
			PreviewBufferPeriod_OkayToProcessUserInput = true;

			// Two entries are appended with the manual trigger first, so index 0 of
			// LPEM_Trigger_Combo is manual and index 1 is external.
			LPEM_Trigger_Combo.Items.Add(new ComboBoxItem { Content = MyLPEM.Volatile.ManualTrigger.Caption });
			LPEM_Trigger_Combo.Items.Add(new ComboBoxItem { Content = MyLPEM.Externntal.ExternalTrigger.Caption });

			SettingsPanel.Initialize();
			// Assigned here because Initialize_AfterColors later calls InitializeTrendIfNeeded on
			// MyCharts.
			MyCharts = ChartPanel;
			StatisticsPanel.Initialize();

			// The external meter group shows only when its support preference is on. Both
			// data-logging menu items start from the stored enable flag.
			LPEM_Group.Visibility = (MyG!.Preferences.ExternalMeter.EnableSupport) ? Visibility.Visible : Visibility.Collapsed;
			DataLogging_Enable_ApplicationMenuItem.IsChecked = MyG.Preferences.DataLogging.Enabled;
			DataLogging_Enable_MenuItem.IsChecked = MyG.Preferences.DataLogging.Enabled;

		}
		catch (Exception MyException)
		{
			// A failure in any step above skips the remaining steps and is written to the event
			// log as an error.
			EventLogging.WriteEvent(MyException.ToString(), EventLogging.EventTypes.Error);
		}
	}

	/// <summary>
	/// Show Window And Begin Program Startup
	/// </summary>
	void Initialize_DoWork(object? sender, DoWorkEventArgs MyEvtArgs)
	{
		try
		{
			// Preferences are loaded on the UI thread, and the worker waits for that load before
			// the assembly search starts.
			Dispatcher.Invoke((Action)(() =>
			{
				// Load User Preferences
				LoadUserPreferences();
			}));

			// Runs on the worker thread, so the UI is not blocked while assemblies are located.
			// The window becomes visible only after this returns.
			MyMeter.LocateRequiredAssemblies();

			Dispatcher.Invoke((Action)(() =>
			{
				MyLogger.Log("MyMeter.LocateRequiredAssemblies returned");

				// Show Window
				Visibility = Visibility.Visible;
				WindowState = WindowState.Normal;

				// Both listeners are added in the same UI call that makes the window visible.
				MyCourier.AddAnyListener(MyBroker);
				MyCourier.AddOneListener(MyBroker, this);

				// Makes WPF re-run CanExecute for every command, so buttons reflect the state
				// reached during start-up.
				CommandManager.InvalidateRequerySuggested();

			}));
		}
		catch (Exception MyException)
		{
			// An error before the second Invoke leaves the window hidden, because visibility is
			// set only there.
			EventLogging.WriteEvent(MyException.ToString(),EventLogging.EventTypes.Error);
		}
	}


	/// <summary>
	/// Do Post Startup Workload After The Following Messages Are Read Off The Queue
	/// 1. SensorType
	/// 2. ColorScheme
	/// 3. SensorIdentity
	/// </summary>
	private void Initialize_AfterColors()
	{
		try
		{
			OperatingMode_Combo.Items.Clear();
			// Modes are listed from LowPower up to the default mode's key inclusive, so the
			// default is always the last entry.
			for (PhoenixOpModes MyId = PhoenixOpModes.LowPower; MyId <= MyDAQ.EntryForId.DefaultOpMode.Key; MyId++)
			{
				OperatingMode_Combo.Items.Add(MyOpMode.EntryForId[MyId].Description);
			}

			Wavelength_Combo.Items.Clear();
			// Ends as the last index whose wavelength equals LastWavelength, or 0 when none
			// matches. Example: with wavelengths 532, 800 and 1064 and a last wavelength of 800,
			// the index is 1.
			int DefaultWavelengthI = 0;
			for (int I = 0; I <= MyDAQ.EntryForWavelength.MaxI; I++)
			{
				Wavelength_Combo.Items.Add(MyDAQ.EntryForI[I].Wavelength);
				if (MyDAQ.EntryForI[I].Wavelength == MyDAQ.Settings.LastWavelength)
				{
					DefaultWavelengthI = I;
				}
			}

			TriggerSource_Combo.Items.Clear();
			// The loop runs over enum values, and each caption is looked up by id, so the list
			// order follows the enum order from CS5 to Minimum.
			for (PhoenixTriggerSources MyId = PhoenixTriggerSources.CS5; MyId <= PhoenixTriggerSources.Minimum; MyId++)
			{
				TriggerSource_Combo.Items.Add(MyDAQ.EntryForId[MyId].Caption);
			}

			TriggerEdge_Combo.Items.Clear();
			for (PhoenixTriggerEdges MyId = PhoenixTriggerEdges.Positive; MyId <= PhoenixTriggerEdges.Negative; MyId++)
			{
				TriggerEdge_Combo.Items.Add(MyDAQ.EntryForId[MyId].Caption);
			}

			NumberResolution_Combo.Items.Clear();
			for (PhoenixNumberResolutions MyId = PhoenixNumberResolutions.Double; MyId <= PhoenixNumberResolutions.Integer; MyId++)
			{
				NumberResolution_Combo.Items.Add(MyDAQ.EntryForId[MyId].Caption);
			}

			AnalogOut_Combo.Items.Clear();
			// Gains double starting from 1 up to the maximum. A maximum of 16 gives 1, 2, 4, 8,
			// 16, and a maximum of 20 gives the same list.
			for (int Gain = 1; Gain <= MyDAQ.EntryForGain.Maximum; Gain *= 2)
			{
				AnalogOut_Combo.Items.Add(Gain);
			}

			MeasurementChoice_Combo.Items.Clear();
			for (PhoenixPulseMeasureChoices MyId = PhoenixPulseMeasureChoices.Pmax; MyId <= PhoenixPulseMeasureChoices.Etsp; MyId++)
			{
				MeasurementChoice_Combo.Items.Add(MyDAQ.EntryForId[MyId].Caption);
			}

			// Each combo index is set from the default entry's key cast to int, so list positions
			// and key values must agree.
			OperatingMode_Combo.SelectedIndex = (int)MyDAQ.EntryForId.DefaultOpMode.Key;
			Wavelength_Combo.SelectedIndex = DefaultWavelengthI;   // Doesn't make sense to have a default outside the range 

			TriggerSource_Combo.SelectedIndex = (int)MyDAQ.EntryForId.DefaultTriggerSource.Key;
			TriggerEdge_Combo.SelectedIndex = (int)MyDAQ.EntryForId.DefaultTriggerEdge.Key;
			NumberResolution_Combo.SelectedIndex = (int)MyDAQ.EntryForId.DefaultNumberResolution.Key;

			// Selects the first gain, which is 1.
			AnalogOut_Combo.SelectedIndex = 0;
			MeasurementChoice_Combo.SelectedIndex = (int)MyDAQ.EntryForId.DefaultMeasurementChoice.Key;

			Acquisition.Visibility = Visibility.Visible;
			Calibration.Visibility = Visibility.Visible;
			DataBufferTab.Visibility = Visibility.Visible;

			Speedup.IsChecked = MyG!.HighSpeedModeEnabled;
			// Index 0 is the inch item and index 1 the other unit, the same mapping
			// AreaCorrectionDimension_SelectionChanged uses.
			AreaCorrectionDimension_Combo.SelectedIndex = (MyWaveCor.InchUnitsForAreaCorrection ? 0 : 1);
			Initialize_LaunchDialogEntries();

			// Called directly so the trigger panels match the selected source even when setting
			// SelectedIndex did not change the selection and no SelectionChanged event fired.
			TriggerSourceChanged(TriggerSource_Combo.SelectedIndex);
			MyCharts.InitializeTrendIfNeeded();
		}
		catch (Exception MyException)
		{
			// Mysterious
		MyException.ToString();
		}
	}

	/// <summary>
	/// Shut Down Program
	/// </summary>
	void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs MyEvtArgs)
	{
		try
		{
			// Cleared before any other shutdown step.
			AppIsRunning = false;

			// Close Spectrum Window
			MyWaveCor.CurrentWaves = null;
			MyWaveCor.Register(null, null);

			// Stop Capture
			StopCapture(CaptureCallSources.Closing);

			// Delay Task For Reads To Complete
			Thread.Sleep(300);

			// Wait For App To Close
			while (MyMeter.ReadActive && MyMeter.RxCounter > 1)
				;
			// The loop above spins while a read is active and more than one receive is counted.
			// This pause follows it before the port commands are sent.
			Thread.Sleep(100);

			// Enable Communication During Shutdown And Save Close
			MyMeter.FireCommandIfAny<OperationConfig>();
			// Configuration is sent before the close-port command, so it goes out while the port
			// is still open.
			MyMeter.FireCommandIfAny(MyCmd.EntryForType[typeof(ClosePort)]);

			// Report Any Pending Faults
			MyMeter.ReportFaults();

			// Ensure all changes to user preferences are saved
			UserSettings!.Flush();

			// Allow other apps to restart
			StartupMutexes.ReleaseAll();

			Thread.Sleep(100);

			// Save User Settings
			SaveUserPreferences();
		}
		catch (Exception MyException)
		{
			// Unknown
		}

		// Outside the try block, so the ending report runs even when a shutdown step throws.
		MyW.Are.Ending(MyBroker, "PhoenixConnection", "Main", MyStrings.Resources.EndingAppFunc);
	}

	/// <summary>
	/// Kill Program And Ourselves
	/// </summary>
	void MainWindow_Closed(object? Unused, EventArgs MyEvtArgs)
	{
		try
		{
			// Stop PnP Thread
			MyPnP.Stop();

			// Close Waveform Correction Window
			MyWaveCor.CurrentWaves = null;
			MyWaveCor.Register(null, null);

			// Killed By OS
			if ((MyCourier.Ancestor as Window)?.DialogResult == null)
			{
				// Close Serial Port
				if (MyMeter.IsPortOpen)
				{
					// The port is closed here only when the ancestor window's DialogResult is null
					// and the port is still open; a 100 ms pause follows.
					MyMeter.ClosePort();
					Thread.Sleep(100);
				}
			}

			// Report Any Pending Faults
			MyMeter.ReportFaults();

			// Save User Settings
			SaveUserPreferences();

			// Save Settings To Files For Kiosk Mode
			PrivateFile.MachineConfig.SaveApplicationFolder(SystemSettings.SystemSettingsFolder, MyDAQ.MachineConfig, ConfigVersion!);
			MyWindows.SaveAllNow();

			// Exit Process
			var MyProcess = System.Diagnostics.Process.GetCurrentProcess();
			int MyPid = MyProcess.Id;
			// The process kills itself by id after all saving is done, so every save step must
			// stay above this call.
			System.Diagnostics.Process.GetProcessById(MyPid).Kill();
			Thread.Sleep(100);
		}
		catch (Exception MyException)
		{
			// Unexpected
		}

	}

	/// <summary>
	/// Edit Wavelength Combo Box From XML
	/// </summary>
	void WavelengthCombo_EditTable_Click(object Unused, EventArgs MyEvtArgs)
	{
		try
		{
			var MyWindow = new WavelengthTableEdit();
			// The current table is passed by ref. The editor keeps that same object and shows
			// itself without waiting for the user.
			MyWindow.RunToCreateWavelengthSpecificFile(ref WavelengthTables.CurrentTable);
		}
		catch (Exception MyException)
		{
			// Unexpected
		}
	}

	/// <summary>
	/// Remove Wavelength Combo Box Entry From Regkey
	/// </summary>
	void WavelengthCombo_RemoveCurrent_Click(object? Unused, EventArgs MyEvtArgs)
	{
		try
		{
			// Obtain Current Value
			uint MyWavelengthToRemove = (uint)CurrentWavelength();

			// The status bar shows the wavelength being removed, in the error color, before
			// anything changes.
			SetStatus(String.Format(MyStrings.Resources.StrWavelengthTableRemove, MyWavelengthToRemove), ColorSchemeMessage.Error);

			// Stop if running
			StartOrStopCapture(false, CaptureCallSources.DeleteWavelength);

			// Try to enter Low Power mode
			if (MyDAQ.Settings.OperatingMode != PhoenixOpModes.LowPower)
			{
				// The mode is switched through the combo's index, so the
				// OperatingMode_SelectionChanged handler wired in ConnectLayout runs.
				OperatingMode_Combo.SelectedIndex = (int)PhoenixOpModes.LowPower;
			}

			// Remove From Regkey And Collection
			WavelengthTables.CurrentMeterTable.Remove(MyWavelengthToRemove);
			// The wavelength is removed from the meter table first. Then the dedicated combo list
			// is rebuilt, and then statistics are told about the wavelength change.
			Wavelength_Panel.RefreshDedicatedComboWavelengthList();

			// Notify Measurement Of Change
			MyMeasure.Stats.PermanentStatisticsWithWl(MyWaveCor.Measurement.WaveformCorrection.Current, MyDAQ.Settings.LastWavelength,
				MyG!.Preferences.Analysis.StatisticsPeriodInWaveforms, MyG.Preferences.Analysis.AlarmAveragingPeriodInWaveforms, PermanentStatsAction.UponEnteringNewWl);

			// Select Next Position In Combo Box
			if (Wavelength_Combo.Items.Count <= 0)
			{
				// An empty list falls back to the default wavelength; otherwise the first
				// remaining entry is selected.
				SetDefaultWavelength();
				MMTrace.TraceError("No wavelengths to show on the combo box, setting to default wavelength is 800 nm"); // if the wavelength dict becomes empty, set last user wavelength to default wavelength
			}
			else
			{
				Wavelength_Combo.SelectedIndex = 0;
			}

		}
		catch (Exception MyException)
		{
			// Unexpectd
		}
	}

	/// <summary>
	/// Copy Wavelength Combo Box To Clipboard
	/// </summary>
	void WavelengthCombo_CopyTemplate_Click(object Unused, EventArgs MyEvtArgs)
	{
		try
		{
			// Copies only when the table came from a file; otherwise nothing is copied or logged.
			if (WavelengthTables.CurrentTable.HasFile)
			{
				WavelengthTables.CurrentTable.SaveTemplateToClipboard();
				EventLogging.WriteEvent(MyStrings.Resources.StrWavelengthTableCopied, EventLogging.EventTypes.Information);
			}
		}
		catch (Exception MyException)
		{
			// Unexpected
		}
	}

	/// <summary>
	/// Copy Visual Tree To Clipboard
	/// </summary>
	void WavelengthCombo_VisualTreeToClipboard_Click(object? Unused, EventArgs MyEvtArgs)
	{
	}

	/// <summary>
	/// Open Port
	/// </summary>
	void OpenCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		// Indicate Just Opened
		OpenAccessGranted = true;
	}

	/// <summary>
	/// Close Port
	/// </summary>
	void CloseCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		OpenAccessGranted = true;
	}

	/// <summary>
	/// Start Data
	/// </summary>
	void StartCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		// Start and Stop share StartOrStopCapture, tagged as coming from the GUI.
		StartOrStopCapture(true, CaptureCallSources.Gui);
	}

	/// <summary>
	/// Stop Data
	/// </summary>
	void StopCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		StartOrStopCapture(false, CaptureCallSources.Gui);
	}

	/// <summary>
	/// Clear Data
	/// </summary>
	void ClearCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		try
		{
			MyMeasure.Wave.ClearMemory();
		}
		catch (Exception MyException)
		{
			EventLogging.WriteEvent(MyException.ToString(), EventLogging.EventTypes.Error, EventLogging.HandledResult.Handled);
		}
	}

	/// <summary>
	/// Restore Factory Defaults
	/// </summary>
	void RestoreCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		System.Windows.MessageBoxResult MyResult = MessageBox.Show(MyStrings.Resources.StrRestoreDefaults + MyComputer.NewLine +
			MyStrings.Resources.StrDimWindows + MyComputer.NewLine + MyStrings.Resources.StrContinue, MyStrings.Resources.StrRestoreFactory, 
			System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

		// Only a Yes answer resets. After the reset, the default wavelength is set, window
		// positions are saved and command states are re-queried.
		if (MyResult == System.Windows.MessageBoxResult.Yes)
		{
			MyDAQ.Restore.RestoreAllDefaults();    // The preference values are reset as well

			SetDefaultWavelength();
			MyWindows.SaveAllNow();
			CommandManager.InvalidateRequerySuggested();
		}
	}

	/// <summary>
	/// Force Zero Meter Process
	/// </summary>
	void ZeroCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		// Start Zero Operation
		MyMeter.BeginZeroMeterProcess();
	}

	/// <summary>
	/// Import Buffer
	/// </summary>
	void ImportCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		// Imports the smaller of the preference limit and the room left. Example: a limit of 1000,
		// a boundary of 5000 and a count of 4500 give 500. The minimum is taken as long and then
		// cast to int.
		int NumberOfWaveformsForImportBelowLimit = (int)Math.Min((long)MyG.Preferences.DataBuffer.ImportedWaveformMaximum, MyMeasure.Wave.Import.Boundary - MyMeasure.Wave.Import.Count);
		string? NameOfImportedFile = MyFB.PickExistingFile(MyWaveForm.RawFileFilter);

		MyMeasure.Wave.Import.Reading(NameOfImportedFile, NumberOfWaveformsForImportBelowLimit);
	}

	/// <summary>
	/// Export Buffer
	/// </summary>
	void ExportCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		// If Capture Is Running
		if (MyDAQ.BufferIsFilling)
		{
			// Suspend Capture
			MyMeter.FireCommandIfAny<BufferToMemory>(PhoenixBufferActions.HaltInProgress);
			// If capture is filling the buffer, it is halted and its completion awaited before the
			// export writes anything.
			MyDAQ.HaltWaitForCommandCompletion();
		}

		// Export Data
		MyMeasure.Wave.WriteOutRecentWaveforms();
	}

	/// <summary>
	/// Import General Settings
	/// </summary>
	void ImportSettingsCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		MyDAQ.Restore.Settings();

		// After settings are imported, open windows are closed, scales are reset and command
		// states are re-queried.
		CloseWindowsAndResetScales();
		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>
	/// Export General Settings
	/// </summary>
	void ExportSettingsCommand_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		MyDAQ.Settings.Save();
	}

	/// <summary>
	/// Static event, raised through OnPnPChannelRead with a null sender.
	/// </summary>
	static public event EventHandler? PnPChannelRead;

	static public void OnPnPChannelRead()
	{
		// Nothing is posted while the current task is closing. Otherwise the handlers run later on
		// the task's synchronization context, not on the calling thread.
		if (PhoenixApplication.CurrentTask.IsClosing == false)
		{
			PhoenixApplication.ContextForCurrentTask.Post(delegate (object? Unused)
			{
				PnPChannelRead?.Invoke(null, EventArgs.Empty);
			}, null);
		}
	}

	void CheckUpdates_Execute(object Unused, ExecutedRoutedEventArgs MyEvtArgs)
	{
		try
		{
			UpdateInProcess.Start();
			UpdateInProcess.Run(MyBroker, CurrentExecutable.Folder, Assembly.GetExecutingAssembly().GetName().Version!);
		}
		catch (Exception MyException)
		{
			// Unexpected
		}
	}

	void __InvokeWin(PhoenixPanel MyPanel, BindingFlags MyOptions)
	{
		// Default options open the panel the normal way. Any other options first update the
		// statistics menu check and the hidden flag, then pass the options on.
		if (MyOptions == BindingFlags.Default)
		{
			if (MyPanel == MyPanels.IoLog)
			{
				try
				{
					// For the I/O log, the transcript's line format is built from the first trace
					// event. With no events the index throws, and the catch leaves the format
					// unchanged.
					var form = MyMmf.Output.TraceEvents[0].As<LoggedLine>().CreateFormat(CustomManagedBaseExtension.transcriptForm.Value.OwningLogFormat);
					CustomManagedBaseExtension.transcriptForm.Value.CurrentLineFormat = form;
				}
				catch (Exception MyException)
				{
					// Unused
				}
			}

			// The action is assigned before MyPanel.Invoke is called. It uses the log view itself
			// or, for other panels, the view's owner, and for panels other than the log it syncs
			// the statistics menu check.
			PhoenixAvailableOptionsAction = delegate
			{
				IsHiddenWindows = false;
				MyWindow = (MyPanel == MyPanels.IoLog) ? MyPanel.View : MyPanel.View.Owner;
				if (MyPanel != MyPanels.IoLog)
				{
					View_Statistics_MenuItem.IsChecked = MyWindow.Visibility == Visibility.Visible;
				}
			};
			MyPanel.Invoke();


		}
		else
		{
			View_Statistics_MenuItem.IsChecked = MyWindow.Visibility == Visibility.Visible;
			IsHiddenWindows = MyPanel.View.Visibility ==Visibility.Hidden;


			MyPanel.Invoke(null, MyOptions);
		}
	}

	void __RevokeWin(PhoenixPanel MyPanel)
	{
		// The transcript position is saved only if the lazy form already exists, so revoking never
		// creates the form.
		if (MyPanel == MyPanels.IoLog && CustomManagedBaseExtension.transcriptForm.IsValueCreated == true)
		{
			CustomManagedBaseExtension.transcriptForm.Value.SaveWindowPositionsAndSize();
			CustomManagedBaseExtension.transcriptForm.Value.Properties.Enabled =  false;
		}
		MyPanel.Revoke();
	}

	void MeasurementsVisible_Checkbox_Click(object? sender, RoutedEventArgs MyEvtArgs)
	{
		try
		{
			// Checked opens the measurement panel with MyWindow and default options; unchecked
			// revokes it. Errors from calls made too early are logged as handled information.
			if (MeasurementsVisible_Checkbox.IsChecked == true)
			{
				MyPanels.Measurement.Invoke(MyWindow, BindingFlags.Default);
			}
			else
			{
				MyPanels.Measurement.Revoke();
			}
		}
		catch (Exception MyException)
		{
			// Called too early
			EventLogging.WriteEvent(MyException.ToString(), EventLogging.EventTypes.Information, EventLogging.HandledResult.Handled);
		}
	}

	void GraphicsVisible_Checkbox_Click(object? Unused, RoutedEventArgs MyEvtArgs)
	{
		try
		{
		if (GraphicsVisible_Checkbox.IsChecked == true)
		{
			MyPanels.Graphics.Invoke();
		}
		else
		{
			MyPanels.Graphics.Revoke();
		}
		}
		catch (Exception MyException)
		{
			// Called too early
			EventLogging.WriteEvent(MyException.ToString(), EventLogging.EventTypes.Information, EventLogging.HandledResult.Handled);
		}
	}

	void StatisticsVisible_Checkbox_Click(object? Unused, RoutedEventArgs MyEvtArgs)
	{
		// Same pattern as the measurement checkbox but without a catch, so errors propagate to the
		// caller.
		if (StatisticsVisible_Checkbox.IsChecked == true)
		{
			MyPanels.Stats.Invoke(MyWindow, BindingFlags.Default);
		}
		else
		{
			MyPanels.Stats.Revoke();
		}
	}

	void SystemInfoMenuItem_Checked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		// When the system summary window already owns its source, the binding setup is skipped.
		if (MyWindows.SourceForId[MyWindowId.SystemSummary].Owner is SystemSummary)
		{
			return;
		}

		// Binds the ribbon checkbox's IsChecked to the menu item's, so both show the same state.
		var MySource = new Binding("IsChecked") { Source = SystemInfoMenuItem };
		SystemInfoMenuItem.Click -= SystemInfoMenuItem_Click;
		SystemInfoVisible_Checkbox.SetBinding(RibbonCheckBox.IsCheckedProperty, MySource);
		// Removing the handler before adding it leaves exactly one Click subscription on the
		// checkbox, however many times this runs.
		SystemInfoVisible_Checkbox.Click -= SystemInfoMenuItem_Click;
		SystemInfoVisible_Checkbox.Click += SystemInfoMenuItem_Click;
	}

	void SystemInfoMenuItem_Unchecked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		if (MyWindows.SourceForId[MyWindowId.SystemSummary].Owner is SystemSummary)
		{
			return;
		}

		var MySource = new Binding("IsChecked") { Source = SystemInfoMenuItem };
		// The menu item's Checked subscription is removed and added again around the binding
		// change, leaving one subscription.
		SystemInfoMenuItem.Checked -= SystemInfoMenuItem_Click;
		SystemInfoVisible_Checkbox.SetBinding(RibbonCheckBox.IsCheckedProperty, MySource);
		SystemInfoMenuItem.Checked += SystemInfoMenuItem_Click;
	}

	void TranscriptMenuItem_Checked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		try
		{
			// Reading Value creates the lazy form on first use. A disposed form is rebuilt and
			// refilled from every active trace event that yields a line.
			if (CustomManagedBaseExtension.transcriptForm.Value.IsDisposed == true)
			{
				CustomManagedBaseExtension.transcriptForm.Value.CreateNewForm();
				if (MyMmf.Output.TraceEvents.Count > 0)
				{
					foreach (var i in MyMmf.Output.TraceEvents)
					{
						// Each line goes into both the shared list and the form's list box,
						// keeping the two in step.
						if (i.IsActive&&i.TryMakeLine()is { } newLine)
						{
							CustomManagedBaseExtension.listedEventLines.Value.Add(newLine);
							CustomManagedBaseExtension.transcriptForm.Value.AddLineToListbox(newLine);
						}
					}
				}
					

				CustomManagedBaseExtension.transcriptForm.Value.FileNameLinkLabel.Text = MyMmf.Output.FilePath;
				CustomManagedBaseExtension.transcriptForm.Value.AdjustListBoxScrollbar();
				// When the output file exists, the backup label shows the source-file text with an
				// empty link area, and the file link takes the file link color. Otherwise the
				// backup label is blank.
				if (FileSystemInfo.ExistsFile(MyMmf.Output.FilePath))
				{
					CustomManagedBaseExtension.transcriptForm.Value.BackupFileNameLinkLabel.Text = MyStrings.Resources.StrSourceFile;
					CustomManagedBaseExtension.transcriptForm.Value.BackupFileNameLinkLabel.LinkArea = new LinkArea(0, 0);
					CustomManagedBaseExtension.transcriptForm.Value.FileNameLinkLabel.LinkColor = FileSystemInfo.FileLinkColor;
				}
				else
				{
					CustomManagedBaseExtension.transcriptForm.Value.BackupFileNameLinkLabel.Text = string.Empty;
					CustomManagedBaseExtension.transcriptForm.Value.BackupFileNameLinkLabel.LinkArea = new LinkArea(0, 0);
				}

				// The repaint comes after all labels are set, so the rebuilt form takes the
				// current theme.
				CustomManagedBaseExtension.transcriptForm.Value.OnThemeChanged(ColorSchemeAction.RepaintAlreadyExistingControl);

			}
			// Enabled on every check, whether or not the form was rebuilt.
			CustomManagedBaseExtension.transcriptForm.Value.Properties.Enabled = true;
			__InvokeWin(MyPanels.IoLog, BindingFlags.Default);
		}
		catch (Exception MyException)
		{
			// Unexpected
		}
	}

	void TranscriptMenuItem_Unchecked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		try
		{
			if (CustomManagedBaseExtension.transcriptForm.IsValueCreated == true)//if value is created, save it
			{
				CustomManagedBaseExtension.transcriptForm.Value.SaveWindowPositionsAndSize();
				CustomManagedBaseExtension.transcriptForm.Value.Properties.Enabled = false;
			}
			__RevokeWin(MyPanels.IoLog);
		}
		catch (Exception MyException)
		{
			// Unexpected
		}
	}

	void ErrorLogMenuItem_Checked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		__InvokeWin(MyPanels.ErrorLog, BindingFlags.Default);
	}

	void ErrorLogMenuItem_Unchecked(object Unused, RoutedEventArgs MyEvtArgs)
	{
		__RevokeWin(MyPanels.ErrorLog);
	}

	void ContinuousMode_Click(object Sender, RoutedEventArgs Unused)
	{
		if (ContinuousModeCheckBox.IsChecked == true)
		{
			BufferCapacity_TextBox.BorderThickness = new Thickness(MyScheme.RecessedControlBorderThickness);
			BufferCapacity_TextBox.BorderBrush = MyScheme.RecessedControlBorderBrush;

			// The continuous policy depends on whether high-speed mode is on.
			MyDAQ.Settings.SetMemoryPolicyContinuous(MyG!.HighSpeedModeEnabled);

			// Continuous and wait-for-trigger exclude each other: checking one unchecks and
			// disables the other. Unchecking a box does nothing here.
			WaitForTriggerCheckBox.IsChecked = false;
			WaitForTriggerCheckBox.IsEnabled = false;
		}
	}

	void WaitForTrigger_Click(object Sender, RoutedEventArgs Unused)
	{
		if (WaitForTriggerCheckBox.IsChecked == true)
		{
			BufferCapacity_TextBox.BorderThickness = new Thickness(MyScheme.RecessedControlBorderThickness);
			BufferCapacity_TextBox.BorderBrush = MyScheme.RecessedControlBorderBrush;

			MyDAQ.Settings.SetMemoryPolicyTriggered();

			ContinuousModeCheckBox.IsChecked = false;
			ContinuousModeCheckBox.IsEnabled = false;
		}
	}

	void SnapshotModeCheckBox_Click(object Sender, RoutedEventArgs Unused)
	{
		if (SnapshotModeCheckBox.IsChecked == true)
		{
			MyDAQ.Settings.SetMemoryPolicySnapshot();
		}
	}

	void PreTrigger_AcceptText(Control MyUnused)
	{
		try
		{
			// Parses with Number style first, which accepts thousands separators such as "1,000"
			// in an English culture. If that fails it tries Float style, which accepts exponents
			// such as "1e3". When both fail, nothing is stored.
			if (double.TryParse(PreTrigger_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				MyDAQ.Settings.PreTriggerPercent = MyResult;
				return;
			}
			if (double.TryParse(PreTrigger_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
			{
				MyDAQ.Settings.PreTriggerPercent = MyResult;
				return;
			}

			// Internal Error
			Debug.Assert(MyResult == 0);
		}
		catch (Exception MyException)
		{
			// Mysterious
		}
	}

	void PreTrigger_Validate(ref string MyInput)
	{
		try
		{
			int MyResult;
			if (PreTrigger_OkayToProcessUserInput)
			{
				// Parses an integer with Float style, so "1e2" gives 100, but a non-zero fraction
				// such as "12.5" fails and the text reverts to the previous input. A parsed value
				// is clamped to the pre-trigger range and written back as text.
				if (int.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult))
				{
					MyInput = "" + MyDAQ.PreTriggerPercent.Constrain(MyResult);
					return;
				}
				PreTrigger_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
			}
		}
		catch (Exception MyException)
		{
			// Mysterious
		}
	}

	void BufferCapacity_AcceptText(Control MyUnused)
	{
		try
		{
			if (double.TryParse(BufferCapacity_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				// The cast truncates, so 12.9 becomes 12.
				MyDAQ.Settings.BufferCapacity = (int)MyResult;
				return;
			}
			if (double.TryParse(BufferCapacity_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
			{
				MyDAQ.Settings.BufferCapacity = (int)MyResult;
				return;
			}

			// Internal Error
			Debug.Assert(MyResult == 0);
		}
		catch (Exception MyException)
		{
			// Mysterious
		}
	}

	void BufferCapacity_Validate(ref string MyInput)
	{
		if (BufferCapacity_OkayToProcessUserInput == true)
		{
			// Same integer parse and clamp as the pre-trigger field, using the buffer capacity
			// range.
			if (int.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out int MyResult) == true)
			{
				MyInput = "" + MyDAQ.BufferCapacity.Constrain(MyResult);
				return;
			}
			BufferCapacity_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	/// <summary>
	/// Validate User Input To Area Correction In Inches
	/// </summary>
	void AreaCorrectionValue_Validate(ref string MyInput)
	{
		if (AreaCorrection_OkayToProcessUserInput == true)
		{
			if (double.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				// The clamp range follows the selected unit. Example: 25000 typed with inches
				// selected becomes 19999, and 0.001 with the other unit becomes 0.01.
				MyInput = "" + MyResult.Constrain(AreaCorrection_SelectedItemInInchUnits ? MinAreaCorrectionInInches : MinAreaCorrectionInCentimeters, 
					AreaCorrection_SelectedItemInInchUnits ? MaxAreaCorrectionInInches : MaxAreaCorrectionInCentimeters);
				return;
			}
			AreaCorrectionValue.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	/// <summary>
	/// Allow Updates To Controls From User Input For Area Correction Value
	/// </summary>
	void AreaCorrectionValue_AcceptText(Control MyUnused)
	{
		if (double.TryParse(AreaCorrectionValue.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
		{
			// The area is always stored in square centimeters; 2 square inches times 6.4516 gives
			// 12.9032.
			MyWaveCor.AreaCm2 = AreaCorrection_SelectedItemInInchUnits ? MyResult * 6.4516 : MyResult; // Square inches to square cm
			return;
		}
		if (double.TryParse(AreaCorrectionValue.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
		{
			MyWaveCor.AreaCm2 = AreaCorrection_SelectedItemInInchUnits ? MyResult * 6.4516 : MyResult; // Square inches to square cm
			return;
		}

		// Internal Error
		Debug.Assert(MyResult == 0);
	}

	/// <summary>
	/// Detect User Selection Of Area Correction Dimension
	/// </summary>
	void AreaCorrectionDimension_SelectionChanged(object? Unused1, SelectionChangedEventArgs Unused2)
	{
		if (AreaCorrection_OkayToProcessUserInput == true)
		{
			// Index 0 means inches. The current text is validated and accepted again without
			// converting the number, so 10000 typed as square inches becomes 2600 after switching
			// and is stored as 2600 square centimeters.
			AreaCorrection_SelectedItemInInchUnits = (AreaCorrectionDimension_Combo.SelectedIndex == 0) ? true : false;

			MyWaveCor.InchUnitsForAreaCorrection = AreaCorrection_SelectedItemInInchUnits;

			string MyInput = AreaCorrectionValue.Text;
			AreaCorrectionValue_Validate(ref MyInput);
			AreaCorrectionValue.Text = MyInput;
			// AcceptText does not read its control argument, so null is passed.
			AreaCorrectionValue_AcceptText(null!);
		}
	}

	/// <summary>
	/// Toggle area correction
	/// </summary>
	void AreaCorrectionEnabled_Click(object Tracker, RoutedEventArgs Unused)
	{
		MyWaveCor.AreaCorrectionIsEnabled = AreaCorrectionEnabledCheckbox.IsChecked == true;

		if (AreaCorrectionEnabledCheckbox.IsChecked!.Value)
		{
			(Application.Current as Application)!.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Func<object?, object?>(delegate (object? Unused2)
			{
				// Focus moves to the value box at idle priority, after the click is finished, and
				// only when the window is loaded and Control is not held.
				if (IsLoaded && Keyboard.Modifiers != ModifierKeys.Control)   // Annoying
				{
					AreaCorrectionValue.Focus();
				}
				return null;
			}), null);
		}
	}

	/// <summary>
	/// Gain Increase Percentage Validation And User Interface Update
	/// </summary>
	void Gain_AcceptText(Control MyUnused)
	{
		// Uses the same two-style parse as the other fields; the gain is truncated to int.
		if (double.TryParse(GainFactor_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
		{
			MyDAQ.Settings.GainFactor = (int)MyResult;
			return;
		}
		if (double.TryParse(GainFactor_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
		{
			MyDAQ.Settings.GainFactor = (int)MyResult;
		}
	}

	/// <summary>
	/// Gain Increase Percentage Validation For User Input
	/// </summary>
	void Gain_Validate(ref string MyInput)
	{
		if (Gain_OkayToProcessUserInput == true)
		{
			if (int.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out int MyResult) == true)
			{
				// Gain is clamped by the gain entry's ConstrainValue, and the result is written
				// back as text.
				MyInput = "" + MyDAQ.EntryForGain.ConstrainValue(MyResult);
				return;
			}
			GainFactor_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	/// <summary>
	/// Toggle Gain
	/// </summary>
	void GainEnabled_Click(object Tracker, RoutedEventArgs Unused)
	{
		MyDAQ.Settings.GainEnabled = (GainEnabledCheckBox.IsChecked == true);

		if (GainEnabledCheckBox.IsChecked == true)
		{
			(Application.Current as Application)!.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Func<object?, object?>(delegate (object? Unused2)
			{
				if (IsLoaded && Keyboard.Modifiers != ModifierKeys.Control)     // Annoying
				{
					GainFactor_TextBox.Focus();
				}
				return null;
			}), null);
		}
	}

	/// <summary>
	/// Decimation Rate Validation And User Interface Update
	/// </summary>
	void DecimationRate_AcceptText(Control MyUnused)
	{
		if (double.TryParse(DecimationRate_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
		{
			MyDAQ.Settings.DecimationRate = (int)MyResult;
			return;
		}
		if (double.TryParse(DecimationRate_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
		{
			MyDAQ.Settings.DecimationRate = (int)MyResult;
		}
	}

	/// <summary>
	/// Decimation Rate Validation For User Input
	/// </summary>
	void Decimation_Validate(ref string MyInput)
	{
		if (Decimation_OkayToProcessUserInput == true)
		{
			if (int.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out int MyResult) == true)
			{
				// Same integer parse as the other fields, clamped to the decimation range.
				MyInput = "" + MyDAQ.DecimationRate.Constrain(MyResult);
				return;
			}
			DecimationRate_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	/// <summary>
	/// Toggle Decimation
	/// </summary>
	void DecimationEnabled_Click(object Tracker, RoutedEventArgs Unused)
	{
		MyDAQ.Settings.DecimationEnabled = (DecimationEnabled.IsChecked == true);

		if (DecimationEnabled.IsChecked!.Value)
		{
			(Application.Current as Application)!.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Func<object?, object?>(delegate (object? Unused2)
			{
				if ((IsLoaded == true) && (Keyboard.Modifiers != ModifierKeys.Control))    // Annoying
				{
					DecimationRate_TextBox.Focus();
				}
				return null;
			}), null);
		}
	}

	/// <summary>
	/// Pulse Measurement Window Validation For User Input
	/// </summary>
	void PulseEnergyWindow_Validate(ref string MyInput)
	{
		if (PulseMeasurementWindow_OkayToProcessUserInput == true)
		{
			if (int.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out int MyResult) == true)
			{
				// The window length in microseconds is clamped to the pulse measurement range.
				MyInput = "" + MyDAQ.PulseMeasureMicroS.Constrain(MyResult);
				return;
			}
			PulseMeasurementWindow_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	/// <summary>
	/// Pulse Measurement Window Validation And User Interface Update
	/// </summary>
	void PulseEnergyWindow_AcceptText(Control MyUnused)
	{
		if (double.TryParse(PulseMeasurementWindow_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
		{
			MyDAQ.Settings.PulseMeasureMicroS = (int)MyResult;
			return;
		}
		if (double.TryParse(PulseMeasurementWindow_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
		{
			MyDAQ.Settings.PulseMeasureMicroS = (int)MyResult;
		}
	}

	void TriggerLevelValue_AcceptText(Control MyUnused)
	{
		// A null output string leaves the trigger value alone; a parse result of null is stored as
		// 0.
		if (TriggerLevelValue_TextBox.OutputString == null)
			return;

		double MyResult = SharedLibrary.Extensions.MyParse(TriggerLevelValue_TextBox.OutputString) ?? 0;
		MyDAQ.Settings.TriggerValue = MyResult;
		// The percent box is refreshed from the meter's percent with one decimal, so 12.34 shows
		// as "12.3".
		TriggerLevelPercent_TextBox.Text = MyDAQ.TriggerPercent.ToString("F1", CultureInfo.CurrentCulture);
	}

	void TriggerLevelValue_Validate(ref string MyInput)
	{
		if (TriggerLevel_OkayToProcessUserInput == true)
		{
			if (double.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				// Clamped to the meter's trigger range and rounded to TriggerNumberRelativeOffset
				// decimal places.
				MyInput = "" + Math.Round(MyResult.Constrain(MyDAQ.MinTriggerRange, MyDAQ.MaxTriggerRange), MyDAQ.TriggerNumberRelativeOffset);
				return;
			}
			TriggerLevelValue_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	void TriggerLevelPercentValue_AcceptText(Control MyUnused)
	{
		try
		{
			double MyResult = SharedLibrary.Extensions.MyParse(TriggerLevelPercent_TextBox.OutputString) ?? 0;
			// After the percent is stored, the level box is refilled from TriggerValue, keeping
			// the two boxes in step.
			MyDAQ.Settings.TriggerPercent = MyResult;
			TriggerLevelValue_TextBox.Text = MyDAQ.TriggerValue.MyToString(MyDAQ.TriggerNumberRelativeOffset);
		}
		catch (Exception MyException)
		{
			// Unnecessary
		}
	}

	void TriggerLevelPercent_Validate(ref string MyInput)
	{
		if (TriggerLevelPercent_OkayToProcessUserInput == true)
		{
			if (double.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				// Clamped to 0 through 100 and rounded to one decimal: 150 becomes 100, and 33.333
				// becomes 33.3.
				MyInput = "" + Math.Round(MyResult.Constrain(0, 100), 1);
				return;
			}
			TriggerLevelPercent_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
		}
	}

	void NumberFormatMenu_Clicked(object Sender, RoutedEventArgs Unused)
	{
		// Selected 0 picks scientific notation and 1 picks fixed, separately for the level format
		// and the percent format. A click from any other sender changes nothing.
		if (Sender == ScientificNotationNumberFormat)
		{
			MyDAQ.EntryForId[PhoenixResources.TriggerLevelFormat].Selected = 0;
		}

		if (Sender == FixedNotationNumberFormat)
		{
			MyDAQ.EntryForId[PhoenixResources.TriggerLevelFormat].Selected = 1;
		}

		if (Sender == ScientificNotationNumberFormatPercent)
		{
			MyDAQ.EntryForId[PhoenixResources.TriggerLevelPercentFormat].Selected = 0;
		}

		if (Sender == FixedNotationNumberFormatPercent)
		{
			MyDAQ.EntryForId[PhoenixResources.TriggerLevelPercentFormat].Selected = 1;
		}
	}

	void TriggerSource_SelectionChanged(object Sender, SelectionChangedEventArgs Unused)
	{
		int MySelected;

		// A negative index means no selection, as while the combo is being cleared, and is
		// ignored.
		if ((MySelected = TriggerSource_Combo.SelectedIndex) >= 0)
		{
			MyDAQ.EntryForId.DefaultTriggerSource.Selected = MySelected;
			TriggerSourceChanged(MySelected);
		}
	}

	void TriggerEdge_SelectionChanged(object Sender, SelectionChangedEventArgs Unused)
	{
		int MySelected;

		if ((MySelected = TriggerEdge_Combo.SelectedIndex) >= 0)
		{
			MyDAQ.EntryForId.DefaultTriggerEdge.Selected = MySelected;
		}
	}

	void TriggerDelay_AcceptText(Control MyUnused)
	{
		try
		{
			if (double.TryParse(TriggerDelay_TextBox.OutputString, NumberStyles.Number, CultureInfo.CurrentCulture, out double MyResult) == true)
			{
				// The delay is written to MyDAQ.TriggerDelaySeconds, not to MyDAQ.Settings as most
				// other fields are.
				MyDAQ.TriggerDelaySeconds = MyResult;
				return;
			}
			if (double.TryParse(TriggerDelay_TextBox.OutputString, NumberStyles.Float, CultureInfo.CurrentCulture, out MyResult) == true)
			{
				MyDAQ.TriggerDelaySeconds = MyResult;
				return;
			}

			// Internal Error
			Debug.Assert(MyResult == 0);
		}
		catch (Exception MyException)
		{
			// Unclear
		}
	}

	void TriggerDelay_Validate(ref string MyInput)
	{
		try
		{
			if (TriggerDelay_OkayToProcessUserInput)
			{
				if (double.TryParse(MyInput, NumberStyles.Float, CultureInfo.CurrentCulture, out double MyResult))
				{
					MyInput = "" + MyDAQ.TriggerDelaySeconds.Constrain(MyResult);
					return;
				}
				TriggerDelay_TextBox.ForceOrRevertToPreviousInput(ref MyInput);
			}
		}
		catch (Exception MyException)
		{
			// Unclear
		}
	}

	void DataLoggingButton_Click(object? Tracker, RoutedEventArgs MyEvtArgs)
	{
		// Flips the stored flag, copies it into both menu items and the button, then starts or
		// stops logging to match. Both menu items route here, so the three controls stay in step.
		DataLogging_Enable_ApplicationMenuItem.IsChecked = MyG!.Preferences.DataLogging.Enabled = !MyG.Preferences.DataLogging.Enabled;
		DataLogging_Enable_MenuItem.IsChecked = MyG.Preferences.DataLogging.Enabled;
		DataLoggingButton.IsChecked = MyG.Preferences.DataLogging.Enabled;
		if (MyG.Preferences.DataLogging.Enabled)
		{
			MyMeasure.Log.Start();
		}
		else
		{
			MyMeasure.Log.Stop();
		}
	}

	void DataLogging_Enable_MenuItem_Click(object? Tracker, RoutedEventArgs MyEvtArgs)
	{
		DataLoggingButton_Click(null, MyEvtArgs);
	}

	void DataLogging_Properties_MenuItem_Click(object? Tracker, RoutedEventArgs MyEvtArgs)
	{
		try
		{
		// ShowDialog blocks until the data-logging window closes.
		DataLogging MyDataLoggingForm = new DataLogging();
		MyDataLoggingForm.ShowDialog();
		}
		catch (Exception MyException)
		{
		MyException.ToString();
		}
	}

	/// <summary>
	/// The Trigger Source Selection Has Changed On The User Interface
	/// </summary>
	void TriggerSourceChanged(int MySelected)
	{
		// Source indices up to CS4's number show the percent panel, and higher indices show the
		// absolute level panel. Example: if CS4's number is 4, index 4 shows percent and index 5
		// shows level.
		if (PhoenixTriggerSources.CS4.ToNumber() >= MySelected)
		{
			TriggerLevelPercentPanel.Visibility = Visibility.Visible;
			TriggerLevelPanel.Visibility = Visibility.Collapsed;
		}
		else
		{
			TriggerLevelPercentPanel.Visibility = Visibility.Collapsed;
			TriggerLevelPanel.Visibility = Visibility.Visible;
		}
	}

	void ForceTriggerButton_Click(object? Tracker, RoutedEventArgs MyEvtArgs)
	{
		MyMeter.FireCommandIfAny(MyCmd.Entry(PhoenixBufferActions.ForceTriggerEvent));
	}

	/// <summary>
	/// Connect Window Layout To Commands And Event Handlers
	/// </summary>
	void ConnectLayout()
	{
		// Window
		SizeChanged += PhoenixMeterWindow_SizeChanged;
		// Loaded, Closing and Closed are attached here, so they run only for an instance whose
		// constructor reached this method.
		LocationChanged += PhoenixMeterWindow_LocationChanged;
		Loaded += MainWindow_Loaded;
		Closing += MainWindow_Closing;
		Closed += MainWindow_Closed;

		// Wavelength Context Menu
		System.Windows.Controls.ContextMenu WavelengthMenu = new System.Windows.Controls.ContextMenu();
		// One menu is shared by both wavelength combos and is also stored as a resource under the
		// WavelengthContextMenu key.
		WavelengthMenu.Items.Add(NewLayoutMenuItem("Remove Current Wavelength", WavelengthCombo_RemoveCurrent_Click));
		WavelengthMenu.Items.Add(NewLayoutMenuItem("Edit Wavelength Table", WavelengthCombo_EditTable_Click));
		WavelengthMenu.Items.Add(NewLayoutMenuItem("Copy Wavelength Template", WavelengthCombo_CopyTemplate_Click));
		WavelengthMenu.Items.Add(NewLayoutMenuItem("Copy Visual Tree", WavelengthCombo_VisualTreeToClipboard_Click));
		Resources["WavelengthContextMenu"] = WavelengthMenu;

		// Commands
		CommandBindings.Add(new CommandBinding(OpenCommand, OpenCommand_Execute, CanExecute_IfMeterCanOpen));
		CommandBindings.Add(new CommandBinding(CloseCommand, CloseCommand_Execute, CanExecute_IfMeterIsOpen));
		CommandBindings.Add(new CommandBinding(StartCommand, StartCommand_Execute, CanExecute_IfMeterCanStart));
		CommandBindings.Add(new CommandBinding(StopCommand, StopCommand_Execute, CanExecute_IfMeterCanStop));
		CommandBindings.Add(new CommandBinding(ClearCommand, ClearCommand_Execute, ClearCommand_CanExecute));
		CommandBindings.Add(new CommandBinding(RestoreCommand, RestoreCommand_Execute, CanExecute_IfMeterIsOpen));
		CommandBindings.Add(new CommandBinding(ZeroCommand, ZeroCommand_Execute, CanExecute_Zero));
		CommandBindings.Add(new CommandBinding(ImportCommand, ImportCommand_Execute, CanExecute_IfMeterCanLoad));
		CommandBindings.Add(new CommandBinding(ExportCommand, ExportCommand_Execute, CanExecute_IfBufferNotEmpty));
		CommandBindings.Add(new CommandBinding(ImportSettingsCommand, ImportSettingsCommand_Execute, CanExecute_IfMeterIsOpen));
		CommandBindings.Add(new CommandBinding(ExportSettingsCommand, ExportSettingsCommand_Execute, CanExecute_IfMeterIsOpen));
		CommandBindings.Add(new CommandBinding(ExportStatisticsCommand, ExportStatisticsCommand_Execute, CanExecute_IfMeterIsOpen));
		// These four bindings are added without a CanExecute handler.
		CommandBindings.Add(new CommandBinding(CheckUpdatesCommand, CheckUpdates_Execute));
		CommandBindings.Add(new CommandBinding(HelpCommand, Help_Execute));
		CommandBindings.Add(new CommandBinding(AboutCommand, About_Execute));
		CommandBindings.Add(new CommandBinding(ExitCommand, Exit_Execute));

		// Ribbon
		RibbonPanel.SelectionChanged += RibbonPanel_SelectionChanged;

		QuickWavelengthCombo.ContextMenu = WavelengthMenu;
		QuickWavelengthCombo.SelectionChanged += Wavelength_SelectionChanged;
		QuickWavelengthCombo.PreviewKeyDown += WavelengthCombo_PreviewKeyDown;
		QuickWavelengthCombo.PreviewTextInput += WavelengthCombo_PreviewTextInput;
		QuickWavelengthCombo.LostFocus += WavelengthCombo_LostFocus;

		// Application Menu
		DataLogging_Enable_ApplicationMenuItem.Click += DataLogging_Enable_MenuItem_Click;
		DataLoggingMenuItem.Click += DataLogging_Properties_MenuItem_Click;
		View_Measurement_MenuItem.Click += View_Measurement_MenuItem_Click;
		View_Graphics_MenuItem.Click += View_Graphics_MenuItem_Click;
		View_Statistics_MenuItem.Click += View_Statistics_MenuItem_Click;
		View_GridSliders_MenuItem.Click += View_GridSliders_MenuItem_Click;
		SystemInfoMenuItem.Checked += SystemInfoMenuItem_Checked;
		SystemInfoMenuItem.Unchecked += SystemInfoMenuItem_Unchecked;
		IoLogMenuItem.Checked += TranscriptMenuItem_Checked;
		IoLogMenuItem.Unchecked += TranscriptMenuItem_Unchecked;
		ErrorLogMenuItem.Checked += ErrorLogMenuItem_Checked;
		ErrorLogMenuItem.Unchecked += ErrorLogMenuItem_Unchecked;
		EditWavelengthsMenuItem.Click += EditWavelengthsMenuItem_Click;

		// Home Tab
		OperatingMode_Combo.SelectionChanged += OperatingMode_SelectionChanged;
		OperatingRange_Combo.SelectionChanged += OperatingRange_SelectionChanged;
		HighSpeedMode_Checkbox.Click += HighSpeedMode_Click;
		DataLoggingButton.Click += DataLoggingButton_Click;
		DataLogging_Enable_MenuItem.Click += DataLogging_Enable_MenuItem_Click;
		DataLogging_Properties_MenuItem.Click += DataLogging_Properties_MenuItem_Click;

		// Data Buffer Tab
		BufferCapacity_TextBox.AcceptString += BufferCapacity_AcceptText;
		BufferCapacity_TextBox.ValidateString += BufferCapacity_Validate;
		PreTrigger_TextBox.AcceptString += PreTrigger_AcceptText;
		PreTrigger_TextBox.ValidateString += PreTrigger_Validate;
		ContinuousModeCheckBox.Click += ContinuousMode_Click;
		WaitForTriggerCheckBox.Click += WaitForTrigger_Click;
		SnapshotModeCheckBox.Click += SnapshotModeCheckBox_Click;
		PreviewBufferCapacity_TextBox.AcceptString += PreviewCapacity_AcceptText;
		PreviewBufferCapacity_TextBox.ValidateString += PreviewCapacity_Validate;
		PreviewBufferPeriod_TextBox.AcceptString += PreviewPeriod_AcceptText;
		PreviewBufferPeriod_TextBox.ValidateString += PreviewPeriod_Validate;

		// Measurement Tab
		Wavelength_Combo.ContextMenu = WavelengthMenu;
		Wavelength_Combo.SelectionChanged += Wavelength_SelectionChanged;
		Wavelength_Combo.PreviewKeyDown += WavelengthCombo_PreviewKeyDown;
		Wavelength_Combo.PreviewTextInput += WavelengthCombo_PreviewTextInput;
		Wavelength_Combo.LostFocus += WavelengthCombo_LostFocus;
		AreaCorrectionEnabledCheckbox.Click += AreaCorrectionEnabled_Click;
		AreaCorrectionValue.AcceptString += AreaCorrectionValue_AcceptText;
		AreaCorrectionValue.ValidateString += AreaCorrectionValue_Validate;
		AreaCorrectionDimension_Combo.SelectionChanged += AreaCorrectionDimension_SelectionChanged;
		Speedup.Click += Speedup_Click;
		Smoothing.Click += Smoothing_Click;
		GainEnabledCheckBox.Click += GainEnabled_Click;
		GainFactor_TextBox.AcceptString += Gain_AcceptText;
		GainFactor_TextBox.ValidateString += Gain_Validate;
		DecimationEnabled.Click += DecimationEnabled_Click;
		DecimationRate_TextBox.AcceptString += DecimationRate_AcceptText;
		DecimationRate_TextBox.ValidateString += Decimation_Validate;
		PulseMeasurementWindow_TextBox.AcceptString += PulseEnergyWindow_AcceptText;
		PulseMeasurementWindow_TextBox.ValidateString += PulseEnergyWindow_Validate;

		// Triggering Tab
		ScientificNotationNumberFormat.Click += NumberFormatMenu_Clicked;
		FixedNotationNumberFormat.Click += NumberFormatMenu_Clicked;
		TriggerLevelValue_TextBox.AcceptString += TriggerLevelValue_AcceptText;
		TriggerLevelValue_TextBox.ValidateString += TriggerLevelValue_Validate;
		ScientificNotationNumberFormatPercent.Click += NumberFormatMenu_Clicked;
		FixedNotationNumberFormatPercent.Click += NumberFormatMenu_Clicked;
		TriggerLevelPercent_TextBox.AcceptString += TriggerLevelPercentValue_AcceptText;
		TriggerLevelPercent_TextBox.ValidateString += TriggerLevelPercent_Validate;
		TriggerSource_Combo.SelectionChanged += TriggerSource_SelectionChanged;
		TriggerEdge_Combo.SelectionChanged += TriggerEdge_SelectionChanged;
		TriggerDelay_TextBox.AcceptString += TriggerDelay_AcceptText;
		TriggerDelay_TextBox.ValidateString += TriggerDelay_Validate;
		LPEM_Trigger_Combo.SelectionChanged += LPEM_Trigger_SelectionChanged;

		// View Tab
		MeasurementsVisible_Checkbox.Click += MeasurementsVisible_Checkbox_Click;
		GraphicsVisible_Checkbox.Click += GraphicsVisible_Checkbox_Click;
		StatisticsVisible_Checkbox.Click += StatisticsVisible_Checkbox_Click;
		// The ribbon checkboxes share the menu items' handlers, so either control toggles the same
		// window.
		SystemInfoVisible_Checkbox.Checked += SystemInfoMenuItem_Checked;
		SystemInfoVisible_Checkbox.Unchecked += SystemInfoMenuItem_Unchecked;
		TranscriptVisible_Checkbox.Checked += TranscriptMenuItem_Checked;
		TranscriptVisible_Checkbox.Unchecked += TranscriptMenuItem_Unchecked;
		ErrorsVisible_Checkbox.Checked += ErrorLogMenuItem_Checked;
		ErrorsVisible_Checkbox.Unchecked += ErrorLogMenuItem_Unchecked;
		NumberResolution_Combo.SelectionChanged += NumberResolution_SelectionChanged;
		AnalogOut_Combo.SelectionChanged += AnalogOut_SelectionChanged;
		MeasurementChoice_Combo.SelectionChanged += MeasurementChoice_SelectionChanged;
		ContinuousUpdateCheckBox.Click += ContinuousUpdate_Click;
		MeterPollingCheckBox.Click += MeterPolling_Click;
		StopOnMissingSamples_Checkbox.Click += StopOnMissingSamples_Checkbox_Click;
		LogData_Checkbox.Click += LogData_Checkbox_Click;
		UploadSeqIds_Checkbox.Click += UploadSeqIds_Checkbox_Click;

		// Developer Tab
		AddImpersonationGroup("System Flags", 5, ImpersonateSystemFlags_Checkbox_Click);
		AddImpersonationGroup("System Faults", 11, ImpersonateSystemFaults_Checkbox_Click);
		AddImpersonationGroup("Data Flags", 11, ImpersonateDataFlags_Checkbox_Click);

		// Status Bar
		ForceTriggerButton.Click += ForceTriggerButton_Click;

		System.Windows.Controls.ContextMenu AmbientOffsetMenu = new System.Windows.Controls.ContextMenu();
		AmbientOffsetMenu.Items.Add(NewLayoutMenuItem("Query Ambient Offset", AmbientOffsetQuery_MenuItem_Click));
		AmbientOffsetPanel.ContextMenu = AmbientOffsetMenu;
	}

	static System.Windows.Controls.MenuItem NewLayoutMenuItem(string MyHeader, RoutedEventHandler MyHandler)
	{
		System.Windows.Controls.MenuItem MyMenuItem = new System.Windows.Controls.MenuItem { Header = MyHeader };
		MyMenuItem.Click += MyHandler;
		return MyMenuItem;
	}

	void AddImpersonationGroup(string MyHeader, int MyCount, RoutedEventHandler MyHandler)
	{
		RibbonGroup MyGroup = new RibbonGroup { Header = MyHeader };
		// Each checkbox is labeled and tagged with its bit number, from 0 to count minus one, so
		// the shared handler can read the bit from Tag.
		for (int MyBit = 0; MyBit < MyCount; MyBit++)
		{
			RibbonCheckBox MyCheckBox = new RibbonCheckBox { Label = MyBit.ToString(CultureInfo.InvariantCulture), Tag = MyBit };
			MyCheckBox.Click += MyHandler;
			MyGroup.Items.Add(MyCheckBox);
		}
		DeveloperTab.Items.Add(MyGroup);
	}
}
