/*
 * Editor window for one wavelength table. RunToCreateWavelengthSpecificFile swaps in the caller's
 * table and shows the window without blocking. Window_Loaded then restores the position, loads the
 * table into the status text and creates a new table, and each menu handler forwards its command
 * to the table. Closing saves window positions and disposes the table.
 */
namespace PhoenixConnection;

/// <summary>
/// Interaction logic for WavelengthTableEdit.xaml
/// </summary>
public partial class WavelengthTableEdit : Window, ILocationAndSize
{
	WavelengthTable MyWavelengthTable = new WavelengthTable();

	public WavelengthTableEdit()
	{
		InitializeComponent();
	}

	void Window_Loaded(object sender, RoutedEventArgs MyEvtArgs)
	{
		MyScheme.InitializingEditWavelength();

		WindowPositioning<WavelengthTableEdit> NewPosition = new(this);
		NewPosition.RestorePosition();

		// Load table for current wavelength
		MyWavelengthTable.OnRunToEnableCurrentWavelength();

		try
		{
			MyWavelengthTable.Attendant.RunToEnableCurrentWavelength();
			MyWavelengthTable.Load(StatusText);
			// The write button's handler names the file from the date and time.
			MyWavelengthTable.WriteData.Clicked = MyWavelengthTable.SetFileNameToDateTime;
		}
		catch (Exception MyException)
		{
			// A load failure is shown to the user, and the remaining loading steps still run.
			MessageBox.Show(MyException.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		MyWavelengthTable.Properties.Enabled = false;
		RemoveDetectorsMenuItem.IsEnabled = false;

		// Replace With File Version Of Table
		MyWavelengthTable.CreateNewTable();
	}

	void Window_Closing(object? Unused1, CancelEventArgs Unused2)
	{
		MyWindows.SaveAllNow();
		MyWavelengthTable.DisposeTable();
	}

	// method executed when the user clicks on cancel button
	void Cancel(object Unused1, RoutedEventArgs Unused2)
	{
		this.Close();
	}

	void OpenFromDialog(object Unused1, RoutedEventArgs Unused2)
	{
		MyWavelengthTable.FromFileOpenDialog();
	}

	void SaveBackup(object Unused1, RoutedEventArgs Unused2)
	{
		MyWavelengthTable.SaveBackup();

		// Save window position
		MyWindows.SaveAllNow();
	}

	void CreateNewWavelength(object Unused1, RoutedEventArgs Unused2)
	{
		MyWavelengthTable.CreateNewWavelength();
	}

	void RemoveDetectors(object Unused1, RoutedEventArgs Unused2)
	{
		MyWavelengthTable.RemoveDetectors();
	}

	void OpenFromCalibrationFile(object Unused1, RoutedEventArgs Unused2)
	{
		MyWavelengthTable.FromLegacyCalFileOpenDialog();
	}

	/// <summary>
	/// Show The Editor For The Given Wavelength Table
	/// </summary>
	public void RunToCreateWavelengthSpecificFile(ref WavelengthTable MyTable)
	{
		// Set before Show, so Window_Loaded works on the caller's table; this same object is
		// disposed when the window closes.
		MyWavelengthTable = MyTable;
		StatusText.Text = MyWavelengthTable.FileInfo.Name;
		Show();
		this.BringIntoView();
	}
}
