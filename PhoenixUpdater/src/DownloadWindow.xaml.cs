using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading.Tasks;
using SharedLibrary;

namespace PhoenixUpdater
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow : Window
    {
        /**********************************************************************************/
        //  Protected fields
        /**********************************************************************************/
        /// <summary>
        /// The list of available foles to download.
        /// </summary>
        protected Updater DownloadSite;
        /// <summary>
        /// The current application version
        /// </summary>
        protected VersionMoniker CurrentVersion;
        /// <summary>
        /// The file xfer method.
        /// </summary>
        protected DownloadManager DownloadManager;
        /// <summary>
        /// The state of the file download process
        /// </summary>
        protected bool DownloaderRunning;

        /**********************************************************************************/
        //  Protected properties
        /**********************************************************************************/
        /// <summary>
        /// The selected file to download
        /// </summary>
        protected RemoteItemInfo  SelectedItem {get{return DownloadSite.SelectedItem;}}
        /// <summary>
        /// Name of the file.
        /// </summary>
        protected string DestinationFilename {get {return System.IO.Path.Combine(DownloadManager.DesktopFolder, SelectedItem.Filename);}}

        /**********************************************************************************/
        //  Constructor
        /**********************************************************************************/
        public DownloadWindow(Updater site, VersionMoniker currentVersion)
        {
            InitializeComponent();
            CurrentVersion = currentVersion;
            CurrentVersionTextbox.Text = CurrentVersion.ToString();
            DownloadSite = site;
        }

        /**********************************************************************************/
        /// <summary>
        /// Upon startup, we'll load the window with the item to be downloaded, and 
        /// start a task to do so.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Filename.Text = SelectedItem.Filename;
            Filesize.Text = SelectedItem.FileSize.ToString();
            SelectedVersion.Text = SelectedItem.Version.ToString();
            IsOlderWarning.Visibility = (SelectedItem.Version < CurrentVersion) ? Visibility.Visible : Visibility.Collapsed;

            BytesLoaded.Text = "0";
            Percent.Text = "0%";
            ElapsedTime.Text = "0";
            EstimatedRemaining.Text = "";
            LaunchButton.Visibility = Visibility.Collapsed;

            if (File.Exists(DestinationFilename))
            {
              var result = MessageBox.Show("Destination file " + DestinationFilename + " already exists; overwrite?", "Destination File Exists", MessageBoxButton.YesNo,MessageBoxImage.Question);
              if(result == MessageBoxResult.Yes)
              {
                File.Delete(DestinationFilename);
              } else {
                return;
              }
            }

            DownloadManager = new DownloadManager();
            DownloadManager.ReportProgress += InvokeReportProgress;
            DownloadManager.DownloadError += InvokeDownloadError;
            DownloadManager.DownloadComplete += InvokeDownloadComplete;
            DownloaderRunning = true;
            Task.Run(() => DownloadManager.DownloadFileAsync(DownloadSite.RemoteUrl, DestinationFilename));
        }
        /**********************************************************************************/
        /// <summary>
        /// Dispatch the report progress event to the UI thread.
        /// </summary>
        /// <param name="manager"></param>
        private void InvokeReportProgress(IDownloadManager manager)
        {
            Dispatcher.BeginInvoke(new Action<IDownloadManager>(ReportProgress), manager);
        }
        /**********************************************************************************/
        /// <summary>
        /// Reset all the display items regarding progress.
        /// </summary>
        /// <param name="manager"></param>
        private void ReportProgress(IDownloadManager manager)
        {
            Progress.Value = manager.Percentage;
            Percent.Text = manager.Percentage.ToString("F1") + "%";
            BytesLoaded.Text = manager.BytesLoaded.ToString();
            double elapsedMinutes = manager.Elapsed.TotalMinutes;
            ElapsedTime.Text = elapsedMinutes.ToString("F2");
            if(manager.Percentage > 0.05)
            {
                double estimatedMinutes = elapsedMinutes * SelectedItem.FileSize / manager.BytesLoaded - elapsedMinutes;
                EstimatedRemaining.Text = estimatedMinutes.ToString("F2");
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Dispatch the Download Complete function to the main thread.
        /// </summary>
        private void InvokeDownloadComplete()
        {
            Dispatcher.BeginInvoke(new Action(OnDownloadComplete));
        }
        /**********************************************************************************/
        /// <summary>
        /// Turn on the launch button and note the state is not running.
        /// </summary>
        private void OnDownloadComplete()
        {
            DownloaderRunning = false;
            LaunchButton.Visibility = Visibility.Visible;
        }
        
        /**********************************************************************************/
        /// <summary>
        /// Error means it needs to close out and beep at the user.
        /// </summary>
        /// <param name="error"></param>
        private void InvokeDownloadError(string error)
        {
            Dispatcher.BeginInvoke(new Action<string>(OnDownloadError), error);
        }
        private void OnDownloadError(string error)
        {
            DownloaderRunning = false;
            MessageBox.Show(error, "Download Error", MessageBoxButton.OK, MessageBoxImage.Error);
            this.Close();
        }
        /**********************************************************************************/
        /// <summary>
        /// Click on the quit button 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            if (DownloaderRunning)
            {
                DownloadManager.AbortDownload();
                DownloaderRunning = false;
                return;
            }
            this.Close();
      }

        /**********************************************************************************/
        /// <summary>
        /// Click on the launch button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
          if (ShutdownLabMaxProWindow.Shutdown())
          {
            Process.Start(new ProcessStartInfo(DestinationFilename) { UseShellExecute = true });
            this.Close();
          }
        }
    }
}
