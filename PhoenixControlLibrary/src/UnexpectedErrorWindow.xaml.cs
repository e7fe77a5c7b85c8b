using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using System.Windows;
using System.Diagnostics;
using SharedLibrary;
using System.Reflection;
using Microsoft.Win32;

namespace PhoenixControlLibrary
{
	//  Handle unexpected errors on the application's main UI thread.
	//
	//  This window shows a banner including the version of the application build.
	//  It also offers the user to continue or exit the application.
	//  The message may or may not indicate that recover is not possible.
	[API(APICategory.Framework)]
	public partial class UnexpectedErrorWindow : Window
	{
		/// <summary>
		/// Set once in the constructor and read by Window_Loaded and SaveReport_Click, so the
		/// exception passed in must not be null.
		/// </summary>
		Exception Exception;
		string Category;
		
		//  If isTerminating is true, then we cannot continue and the NoRecovery message is shown
		public UnexpectedErrorWindow(string category, Exception exception, bool isTerminating = false)
		{
			InitializeComponent();
			// The category is shown at once and also kept for the saved report and the debug
			// trace.
			ErrorCategory.Text =  Category = category;
			// Only a terminating error shows the no-recovery banner; the Ignore button stays
			// visible either way.
			NoRecovery.Visibility = isTerminating ? Visibility.Visible : Visibility.Collapsed;
			Exception = exception;
		}

		public static string VersionString                    // e.g. "1.2.0.12"
		{
			// Reports the version of the assembly holding this window, which is the application
			// build only when this library ships with it.
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Centring runs on Loaded, when the window has a size to centre with.
			this.CenterOnMain();
		
			//  Add the assembly version
			MainMessage.Text =
				"Phoenix Connection " + VersionString +
				" has encountered an unexpected error. " +
				"Many such errors may be safely ignored, but if the problem persists, " +
				"you may need to restart the application. " +
				"If this is the first time you've seen this message you could help by " +
				"saving the report to a file and emailing it to us.";

			ErrorMessage.Text = Exception.Message;
			// The inner-error panel collapses when there is no inner exception, so an empty label
			// never shows.
			InnerException.Visibility = Exception.InnerException != null ? Visibility.Visible : Visibility.Collapsed;
			if (Exception.InnerException != null)
				InnerErrorMessage.Text = Exception.InnerException.Message;

			DebugTraceException(Category, Exception);
		}

		void Window_Closed(object sender, EventArgs e)
		{
		}

		private void ExitApp_Click(object sender, RoutedEventArgs e)
		{
			// Exit ends the process at once with this code; no other window gets a chance to
			// close.
			System.Environment.Exit(909);                        // Arbitrary code for Fatal Error exit
		}

		private void IgnoreError_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		
		private void SaveReport_Click(object sender, RoutedEventArgs e)
		{
			//  Suggest a timestamp filename by default
			string defaultPathname = StandardPathnames.TimestampFilenameOnDesktop(".txt");
			
			var dialog = new SaveFileDialog
				{
					Title = "Save Error Report File",
					OverwritePrompt = true,
					DefaultExt = ".txt",
					FileName = Path.GetFileNameWithoutExtension(defaultPathname),
					InitialDirectory = Path.GetDirectoryName(defaultPathname)
				};
			
			// ShowDialog returns a nullable bool; Value is false on cancel, so no file is written
			// then.
			if (dialog.ShowDialog().Value)
			{
				// The name and folder chosen in the dialog, the suggested ones by default.
				string targetPathname = dialog.FileName;
				using (var s = File.CreateText(targetPathname))
				{
					s.WriteLine(DateTime.Now.ToString());
					s.WriteLine("Category: " + Category);
					s.WriteLine("Type: " + Exception.GetType().ToString());
					s.WriteLine("Message: " + Exception.Message);
					s.WriteLine("Traceback:");
					// Indents every stack frame by one tab, splitting on CRLF; an exception that was
					// never thrown has no StackTrace and writes an empty line.
					s.WriteLine("\t" + Exception.StackTrace?.Replace("\r\n", "\r\n\t"));  // assume \r\n
					if (Exception.InnerException != null)
					{
						// Only the first inner exception is written; deeper nesting is left out.
						s.WriteLine("\nInner Exception:\n\t" + Exception.InnerException.GetType().ToString() + "\n\tMessage:" + Exception.InnerException.Message + "\n");
					s.WriteLine("\tTraceback:");
						s.WriteLine("\t\t" + Exception.InnerException.StackTrace?.Replace("\r\n", "\r\n\t\t"));  // assume \r\n
					}
				}
				// Disabled after one save so the same report is not written twice to the same
				// path.
				SaveReport.IsEnabled = false;
			}
		}

		public static void DebugTraceException(string title, Exception e)
		{
		}
	}	//  class UnexpectedErrorWindow
	
}		//  PhoenixControlLibrary
