using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Diagnostics;

namespace PhoenixUpdater
{
    public class DownloadManager : IDownloadManager
    {
        private const int BlockSize = 512;
        protected HttpWebRequest request;
        // HttpWebRequest.Abort no longer stops a response already being read; the read loop checks this.
        private volatile bool aborted;

        public delegate void PercentageChangedDelegate(IDownloadManager This);
        public delegate void DownloadErrorDelegate(string error);
        public delegate void DownloadCompleteDelegate();
        public event PercentageChangedDelegate ReportProgress;
        public event DownloadCompleteDelegate DownloadComplete;
        public event DownloadErrorDelegate DownloadError;

        /**********************************************************************************/
        /// <summary>
        /// Percent downloaded
        /// </summary>
        public double Percentage { get; private set; }
        /**********************************************************************************/
        /// <summary>
        /// Bytes transferred so far
        /// </summary>
        public long BytesLoaded { get; private set; }
        /**********************************************************************************/
        /// <summary>
        /// Stopwatch that measures how long it has taken to download the data.
        /// </summary>
        public Stopwatch Stopwatch { get; private set; }
        /**********************************************************************************/
        /// <summary>
        /// Timespan measuring the elapsed time from beginning the download.
        /// </summary>
        public TimeSpan Elapsed { get { return Stopwatch.Elapsed; } }
        
        /**********************************************************************************/
        /// <summary>
        /// Single method to send the progress event on anything that changes.
        /// </summary>
        public void OnReportProgress()
        {
            if (ReportProgress != null)
            {
                ReportProgress(this);
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Send the download complete event.
        /// </summary>
        public void OnDownloadComplete()
        {
            Stopwatch.Stop();
            OnReportProgress();
            if (DownloadComplete != null)
            {
                DownloadComplete();
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Send the download error event.
        /// </summary>
        /// <param name="error"></param>
        public void OnDownloadError(string error)
        {
            Stopwatch.Stop();
            if (DownloadError != null)
            {
                DownloadError(error);
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Get the desktop path
        /// </summary>
        /// <returns></returns>
        public static string DesktopFolder{get {return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);}}

        /**********************************************************************************/
        /// <summary>
        /// Simple method to download a file and put it on the desktop for the user to inspect
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async  Task DownloadFileAsyncToDesktop(string url)
        {
            var localFilename = Path.GetFileName(url);
            var localPath = Path.Combine(DesktopFolder, localFilename);
            try {
                PrepareDownload(url, localPath);
                await StartDownload(localPath);
           } catch (Exception ex) {
                DownloadError(ex.Message);
            }
        }
        /**********************************************************************************/
        /// <summary>
        /// Full-version of downloading a file and putting it where told.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public async Task DownloadFileAsync(string url, string localPath)
        {
            try {
                PrepareDownload(url, localPath);
                await StartDownload(localPath);
           } catch (Exception ex) {
                DownloadError(ex.Message);
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Part 1 of the download routine. Starts the webrequest and indicates where to store it.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localPath"></param>
        private void PrepareDownload(string url, string localPath)
        {
            Stopwatch = Stopwatch.StartNew();
            aborted = false;
            request = (HttpWebRequest)WebRequest.Create(url);
            ResumeDownload(localPath);
            Percentage = 0.0;
        }
        /**********************************************************************************/
        /// <summary>
        /// Is the file already there? No problem. 
        /// </summary>
        /// <param name="localPath"></param>
        private void ResumeDownload(string localPath)
        {
            if(File.Exists(localPath))
            {
                using (FileStream localFileStream = File.OpenRead(localPath))
                {
                    request.AddRange(localFileStream.Length);
                }
            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Actually begin the httpwebrequest.
        /// </summary>
        /// <param name="localPath"></param>
        /// <returns></returns>
        private async Task StartDownload(string localPath)
        {
            WebResponse response = await request.GetResponseAsync();

            // A server that ignores the range sends the whole file, which replaces the partial one.
            FileMode mode = ((HttpWebResponse)response).StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create;
            using (Stream remoteStream = response.GetResponseStream())
            {
                using (FileStream localFileStream = new FileStream(localPath, mode))
                {
                    // The percentage counts the bytes already held as well as the ones sent.
                    DownloadAndStoreBlocks(remoteStream, localFileStream, localFileStream.Length + response.ContentLength);
                }
            }
            OnDownloadComplete();
        }
        /**********************************************************************************/
        /// <summary>
        /// The bulk of the download dealing with chunk at a time calcs and updates.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="totalSize"></param>
        private void DownloadAndStoreBlocks(Stream source, Stream destination, long totalSize)
        {
            byte[] block = new byte[BlockSize];
            while (true)
            {
                if (aborted)
                    throw new WebException("The request was aborted: The request was canceled.", WebExceptionStatus.RequestCanceled);
                int realSize = source.Read(block, 0, BlockSize);
                if (realSize <= 0)
                    break;

                destination.Write(block, 0, realSize);

                CalculateAndRaisePercentage(destination.Length, totalSize);
            }
        }
        /**********************************************************************************/
        /// <summary>
        /// Does the actual calcs and updates everyone on how the thing is doing.
        /// </summary>
        /// <param name="sizeDownloaded"></param>
        /// <param name="totalSize"></param>
        private void CalculateAndRaisePercentage(long sizeDownloaded, long totalSize)
        {
            BytesLoaded = sizeDownloaded;
            Percentage = Math.Round((double)sizeDownloaded / totalSize * 100, 2);
            OnReportProgress();
        }

        /**********************************************************************************/
        /// <summary>
        /// Abort the web request.
        /// </summary>
        public void AbortDownload()
        {
            aborted = true;
            request.Abort();
        }

        /**********************************************************************************/
        /// <summary>
        /// Check the md5 for something.
        /// </summary>
        /// <param name="expectedMD5"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool IsTheSameFile(string expectedMD5, string filePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    string realMD5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                    return realMD5.Equals(expectedMD5);
                }
            }
        }
    }
}
