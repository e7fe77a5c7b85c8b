/*
 * Edits the data-logging preferences. Window_Loaded copies the stored enable flag, file-length
 * limit, interval and folder into the controls. Apply writes them back and starts or stops the
 * measurement log. Window_Closing saves the settings and copies the path into the preferences.
 */
namespace PhoenixConnection;
/// <summary>
/// Interaction logic for DataLogging.xaml
/// </summary>
public partial class DataLogging : Window, ILocationAndSize
{
	const int MaxDataLoggingInterval = 9999;

	internal static bool ValidDataLoggingInterval(int DataLoggingInterval)
	{
		// Only the upper limit is checked: 9999 passes and 10000 fails.
		return (DataLoggingInterval <= MaxDataLoggingInterval);
	}

	/// <summary>
	/// Class To Log Statistical Data To A File
	/// </summary>
	public DataLogging()
	{
		InitializeComponent();
	}

	void Window_Loaded(object sender, RoutedEventArgs MyEvtArgs)
	{
		// Restore Position
		WindowPositioning<DataLogging> NextPosition = new(this);
		NextPosition.RestorePosition();

		MyScheme.InitializingDataLogging();

		MyG.Post();
		MyG.Settings.Path = MyG.Preferences.DataLogging.Path;

		EnableLog.IsChecked = MyG.Preferences.DataLogging.Enabled;
		MaxFileLength_UpDown.Value = MyG.Preferences.DataLogging.MaxFileLength;
		// The interval is stored negated on the slider, so an interval of 60 puts the slider at
		// -60.
		LogInterval_Slider.Value = -(MyG.Preferences.DataLogging.LogInterval);
		Path.Content = MyG.NormalizePath(MyG.Settings.Path);

		UpDownButton.UnlimitedMaximum(MaxFileLength_UpDown);
		// If no path is known yet, the data folder is created and the label's text becomes the
		// path, so Window_Closing has a path to save.
		if (MyG!.Settings.Path == null)
		{
			try
			{
			Directory.CreateDirectory(MyBoxedG.DataFolderOnComputer);
			MyG.Settings.Path = Path.Content.ToString();
			}
			catch (Exception MyException)
			{
				MyException.ToString();
			}
		}
		if (MyG.Settings.Path != null) {
			Path.Content = MyG.NormalizePath(MyG.Settings.Path);
		}
	}



	void Window_Closing(object? Unused1, CancelEventArgs Unused2)
	{
		try
		{
			MyG.Pull();
			if (MyG.Settings.Path == null)
			{
				MyG.Settings.Path = Path.Content.ToString();
			}

			MyG.Settings.PutAndSaveTo(MyG.Log);
			MyG.Preferences.DataLogging.Path = MyG.Settings.Path;

			MyWindows.SaveAllNow();
		}
		catch (Exception MyException )
		{
			MyException.ToString();
		}
		
	}

	void Validate_Interval(object? Unused)
	{
		// The slider holds the interval negated, as Window_Loaded and Apply do.
		if (ValidDataLoggingInterval(-(int)LogInterval_Slider.Value) == false)
		{
			// An interval above the limit puts the slider at -10, which is an interval of 10.
			LogInterval_Slider.Value = -10;
		}
	}

	void Apply(object Unused1, RoutedEventArgs Unused2)
	{
		MyG.Preferences.DataLogging.Enabled = (bool) EnableLog.IsChecked;
		MyG.Preferences.DataLogging.MaxFileLength = (int) MaxFileLength_UpDown.Value;
		MyG.Preferences.DataLogging.LogInterval = - (int) LogInterval_Slider.Value;
		// The settings take the path too, as Window_Closing copies them into the preferences.
		MyG.Settings.Path = MyG.Preferences.DataLogging.Path = (String) Path.Content;

		// The change takes effect at once: logging starts or stops without waiting for the window
		// to close.
		if (MyG.Preferences.DataLogging.Enabled) { MyMeasure.Log.Start(); }
		else { MyMeasure.Log.Stop();}

	}

	void Cancel(object Unused1, RoutedEventArgs Unused2)
	{
		this.Close();
	}

	void SelectPath(object Unused1, RoutedEventArgs Unused2)
	{
		FolderBrowserDialog MyDialog = new();
		var MyResult = MyDialog.ShowDialog();

		if (MyResult.ToString() == "OK")
		{
			// Only the label changes here; Apply later copies it into the settings and
			// preferences.
			Path.Content = MyDialog.SelectedPath;
		}
	}
}
