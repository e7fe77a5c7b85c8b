using System;
using System.Threading.Tasks;
using System.Diagnostics;

namespace PhoenixUpdater
{
    /// <summary>
    /// Generic interface for any Download Manager
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// The completion percentage. On the way to 100.
        /// </summary>
        double Percentage { get; }
        /// <summary>
        /// Bytes transferred so far.
        /// </summary>
        long BytesLoaded { get; }
        /// <summary>
        /// Stopwatch that records the transfer time when the transfer is complete or aborted.
        /// </summary>
        Stopwatch Stopwatch { get; }
        /// <summary>
        /// The Stopwatch's elapsed value; total elapsed time.
        /// </summary>
        TimeSpan Elapsed { get; }
        /// <summary>
        /// Event that fires as each block of the transfer is stored.
        /// </summary>
        event DownloadManager.PercentageChangedDelegate ReportProgress;
        /// <summary>
        /// Event that fires when there was aerror so ablort the transfer immediately.
        /// </summary>
        event DownloadManager.DownloadErrorDelegate DownloadError;
        /// <summary>
        /// Event that fires when the file download is complete to facilitate showing the launch button on the UI.
        /// </summary>
        event DownloadManager.DownloadCompleteDelegate DownloadComplete;

        /*************************************************************************************************/
        /// <summary>
        /// The operation. Complete self-contained.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localPath"></param>
        /// <returns></returns>
        Task DownloadFileAsync(string url, string localPath);

        /*************************************************************************************************/
        /// <summary>
        /// If the user wants to stop the transfer before completion.
        /// </summary>
        void AbortDownload();

        /*************************************************************************************************/
        /// <summary>
        /// Additional functionality just in case we decide to add MD5 checksum to the download process.
        /// </summary>
        /// <param name="expectedMD5"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        bool IsTheSameFile(string expectedMD5, string filePath);

    }
}
