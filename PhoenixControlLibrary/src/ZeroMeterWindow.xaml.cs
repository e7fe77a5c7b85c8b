using System.Windows;                            //  for Window
using System.Threading;                          //  for Thread
using System;                                    //  for Action

using PhoenixLibrary;                  //  for PhoenixLibrary
using SharedLibrary;

namespace PhoenixControlLibrary
{
	//  ZeroMeterWindow presents a window while the meter is being calibrated with the Zero function.
	//  Showing the window actually starts the zeroing operation,
	//  then it waits for the zeroing operation to finish, 
	//  finally and closing when it does.
	//  The dialog announces if an error occurs and invites the user to retry the zeroing.
	//  It persists until a zeroing operation concludes successfully or is canceled.
	[API(APICategory.Aspect, 
    "ZeroMeterWindow presents a window while the meter is being calibrated with the Zero function.\r\n" +
    "Showing the window actually starts the zeroing operation,\r\n" +
    "then it waits for the zeroing operation to finish, \r\n" +
    "finally and closing when it does.\r\n" +
    "The dialog announces if an error occurs and invites the user to retry the zeroing.\r\n" +
    "It persists until a zeroing operation concludes successfully or is canceled.")]
	public partial class ZeroMeterWindow : Window
	{
		/// <summary>
		/// The meter owner whose zeroing calls run on the background thread.
		/// </summary>
		protected PhoenixMeter PhoenixMeter;
		
		protected Meter Meter
		{
			// Shortcut to the meter held by PhoenixMeter; throws if no PhoenixMeter was given.
			get { return PhoenixMeter.Meter; }
		}

		//  AutoStartMode chooses one of two operating modes.
		//  If AutoStartMode is true then the dialog will start the zeroing operation
		//  and wait for it to complete.
		//  
		//  AutoStartMode = false is to handle the case where the meter firmware
		//  automatically starts a Zeroing operation each time the meter switches into 
		//  LPEM (Long Pulse Energy Mode). 
		//  The application knows when this can happen, and needs to present
		//  the normal ZeroMeterWindow dialog until the operation completes (or fails).
		//  But it does not need to start the zeroing, it merely waits for it to complete.
		//
		[API("AutoStartMode chooses one of two operating modes.\r\n" +
		"If AutoStartMode is true then the dialog will start the zeroing operation\r\n" +
		"and wait for it to complete.\r\n" +
		"\r\n" +
		"AutoStartMode = false is to handle the case where the meter firmware\r\n" +
		"automatically starts a Zeroing operation each time the meter switches into \r\n" +
		"LPEM (Long Pulse Energy Mode). \r\n" +
		"The application knows when this can happen, and needs to present\r\n" +
		"the normal ZeroMeterWindow dialog until the operation completes (or fails).\r\n" +
		"But it does not need to start the zeroing, it merely waits for it to complete.\r\n" )]
		public bool AutoStartMode { get; protected set; }

		[API("Create a ZeroMeterWindow, providing access to a Meter instance,\r\n" +
		"and specifying whether or not AutoStartMode applies.\r\n" +
		"\r\n" +
		"Creating the window does not make it visible to the user.\r\n" +
		"ZeroMeterWindow should be launched with a ShowDialog method,\r\n" +
		"which will return true iff the user agreed to the zeroing.\r\n" )]
		public ZeroMeterWindow(PhoenixMeter phoenixMeter, bool autoStartMode = true)
		{
			InitializeComponent();
			PhoenixMeter = phoenixMeter;
			AutoStartMode = autoStartMode;
		}

		[API("Launch the dialog. Returns true iff user did not cancel the request.  \r\n" +
		"\r\n" +
		"The meter may reconfigure itself during the zeroing process.  \r\n" +
		"This reconfiguration can change the range list and selected range. " )]
		public new bool? ShowDialog()
		{
			// True when a zero finished and closed the window, false after Cancel.
			base.ShowDialog();
			return Zeroed;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			 this.CenterOnMain();
			// The busy indicator is made on Loaded, not in the constructor, and is disposed in
			// Window_Closing, so it lives exactly as long as the shown window.
			ShowBusy = new ShowBusy(this);				//  dialog has no decoration
			HideError();
			// Zeroing starts only once the window is loaded, so the waiting message is visible
			// before the meter work begins.
			StartThread();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing from Cancel does not stop a running zeroing thread; it is a background
			// thread, so it cannot keep the process alive.
			ShowBusy.Dispose();
		}
		
		protected ShowBusy ShowBusy;

		protected Thread TheThread;

		// Set when a zero finished and closed the window.
		protected bool Zeroed;

		public void StartThread()
		{
			// A fresh thread per attempt, because a finished Thread cannot be restarted; Retry
			// depends on this.
			TheThread = new Thread(()=> ThreadBody());
			TheThread.Name = "ZeroMeterWindowBackground";
			// Background so an unfinished zeroing never blocks application exit.
			TheThread.IsBackground = true;
			TheThread.Start();
		}

		public void ThreadBody()
		{
			bool isTimeout;
			// Both calls block until done and return true on timeout; a true result offers Retry
			// instead of closing.
			if (AutoStartMode)
				isTimeout = PhoenixMeter.ZeroMeter();		// Launch the zeroing and wait for it to finish
			else
				isTimeout = PhoenixMeter.WaitZeroMeter();	// We're just waiting for the meter to spin the zeroing
			if (isTimeout)
				InvokeShowError();
			else
				InvokeClose();
		}

		public void InvokeClose()
		{
			// Invoke is synchronous, so the thread ends only after the UI has handled the close;
			// if the window is already closed this still calls Close on it.
			Dispatcher.Invoke(new Action( ()=> { Zeroed = true; Close(); }));
		}

		public void InvokeShowError()
		{
			// Dispatcher.Invoke marshals to the UI thread, since the panels cannot be touched from
			// the worker.
			Dispatcher.Invoke(new Action( ()=> ShowError()));
		}

		public void ShowError()
		{
			Error.Visibility = Visibility.Visible;
			Normal.Visibility = Visibility.Collapsed;
			ShowBusy.Hide();
		}

		public void HideError()
		{
			Error.Visibility = Visibility.Collapsed;
			Normal.Visibility = Visibility.Visible;
			ShowBusy.Show();
		}

		private void Retry_Click(object sender, RoutedEventArgs e)
		{
			// Back to the waiting view before the new attempt, so Retry cannot be pressed on a
			// result that no longer applies.
			HideError();
			StartThread();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}		//  class ZeroMeterWindow
	
}		//  PhoenixControlLibrary
