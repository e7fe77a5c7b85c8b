using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SharedLibrary;

namespace PhoenixUpdater
{
    /******************************************************************************************/
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private Updater Downloader;
        public VersionMoniker CurrentVersion { get; protected set; }

        /// <summary>
        /// Command-line argument to specify the version of LabMaxPro that launched
        /// us. Of the form:
        /// "/version:0.1.2.3"
        /// </summary>
        public const string CmdArgVersion = "/version:";
        /// <summary>
        /// Command-line argument for an alternate update url; currently ignored.
        /// </summary>
        public const string CmdArgUrl = "/url:";

        /******************************************************************************************/
        //  Constructor
        /******************************************************************************************/
        public MainWindow()
        {
            InitializeComponent();
            ParseCommandLineArgs();
        }
        /******************************************************************************************/
        /// <summary>
        /// Load the remote list when the window opens.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Summary.Visibility = Diagnostic.Visibility = Visibility.Collapsed;
            try
            {
                Downloader = new Updater();
                UpdateListing();
            }
            catch(Exception ex)
            {
                UpdateSummary("Unable to connect to network");
                UpdateDiagnostic(ex.Message);
                Buttons.IsEnabled = false;
                UpdateListView.IsEnabled = false;
            }
        }


        /******************************************************************************************/
        /// <summary>
        /// Update the list of available files based on the toggles and command-line args.
        /// </summary>
        public void UpdateListing()
        {
            UpdateListView.ItemsSource = Downloader.ListItems(CurrentVersion, OlderCheckbox.IsChecked == true, UnqualifiedCheckbox.IsChecked == true, DebugCheckbox.IsChecked == true, AllCheckbox.IsChecked == true);
            if(Downloader.ListItems(CurrentVersion, false, UnqualifiedCheckbox.IsChecked == true, DebugCheckbox.IsChecked == true, AllCheckbox.IsChecked == true).Count() <= 0)
            {
                UpdateSummary("No Versions Newer than "+CurrentVersion+" (what you have now)");
            }
            else
            {
                UpdateSummary();
            }
        }

        /******************************************************************************************/
        /// <summary>
        /// Receive a status message that the user should know.
        /// </summary>
        /// <param name="message"></param>
        public void UpdateSummary(string message = null)
        {
            if (message == null)
            {
                Summary.Visibility = Visibility.Collapsed;
                return;
            }
            Summary.Visibility = Visibility.Visible;
            Summary.Text = message;
        }

        /******************************************************************************************/
        /// <summary>
        /// Specific error or networking message.
        /// </summary>
        /// <param name="message"></param>
        public void UpdateDiagnostic(string message = null)
        {
            if(message == null)
            {
                Diagnostic.Visibility = Visibility.Collapsed;
                return;
            }
            Diagnostic.Visibility = Visibility.Visible;
            Diagnostic.Text = message;
        }

        /******************************************************************************************/
        /// <summary>
        /// Scan the command-line for the known parms.
        /// </summary>
        public void ParseCommandLineArgs()
        {
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                if (arg.ToLower().StartsWith(CmdArgVersion))
                {
                    CurrentVersion = new VersionMoniker(arg.Substring(CmdArgVersion.Length));
                } else if (arg.ToLower().StartsWith(CmdArgUrl))
                {
                    string url = arg.Substring(CmdArgUrl.Length);
                }
            }
        }
        /******************************************************************************************/
        /// <summary>
        /// Simple checkbox for filtering.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            UpdateListing();
        }
        /******************************************************************************************/
        /// <summary>
        /// Click on a version button and start the download process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadItem_Click(object sender, RoutedEventArgs e)
        {
            var asButton = sender as Button;
            if (asButton != null)
            {
                Downloader.SelectedItem = asButton.DataContext as RemoteItemInfo;
                DownloadWindow SelectVersionWindow = new DownloadWindow(Downloader, CurrentVersion);
                this.Hide();
                SelectVersionWindow.ShowDialog();
                this.Close();
            }
        }
    }
}
