/*
 * These are integration tests that run the updater against a local UpdateServer started in the
 * static constructor. The server serves a temporary folder holding a 5000-byte setup file and
 * three decoys, and WebRequest.DefaultWebProxy points at it so every updater request reaches that
 * server. The tests cover filtering the server's list, parsing a list line, downloading with
 * progress, resuming a partial file, failed and aborted downloads, and the MD5 comparison.
 * Expected names are written with "Q_" and turned into real names by Qualified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PhoenixUpdater;
using SharedLibrary;
using Xunit;

namespace PhoenixTests
{
    // The updater reaches the update server stand-in as its HTTP proxy, as a run does.
    public class UpdaterTests
    {
        // A qualified file name carries one of the updater's project qualifiers; "Q_" in the cases
        // below stands for it.
        private static readonly string Qualifier = new RemoteItemInfo("0\tx").ProjectQualifiers[0];
        /// <summary>
        /// The setup file is the only one with real content, so the download tests compare against
        /// Setup.
        /// </summary>
        private static readonly string SetupName = Qualified("Q_1.2.3.4_Setup.exe");
        /// <summary>
        /// The byte cast wraps, so the content repeats 0 to 255 over the 5000 bytes.
        /// </summary>
        private static readonly byte[] Setup = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

        static UpdaterTests()
        {
            string folder = Directory.CreateTempSubdirectory("updates").FullName;
            File.WriteAllBytes(Path.Combine(folder, SetupName), Setup);
            // Each decoy holds its own name as content.
            foreach (string name in new[] { "Q_0.9.0.0_Setup.exe", "Q_1.3.0.0_Debug.exe", "Phoenix_2.0.0.0_Setup.exe" })
            {
                File.WriteAllText(Path.Combine(folder, Qualified(name)), name);
            }
            // Port 0 lets the system pick a free port, which is read back from server.Port for the
            // proxy.
            UpdateServer.Server server = new UpdateServer.Server(folder, 0);
            // The Run task is not awaited, so the server keeps serving while the tests run.
            _ = server.Run();
            // The proxy is set for the whole process, so every test here goes through this server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        }

        private static string Qualified(string text)
        {
            // Every "Q_" is replaced, including each name in a space-separated list of expected
            // names.
            return text.Replace("Q_", Qualifier + "_");
        }

        private static string LocalPath()
        {
            // The random name is only generated and no file is created, so each test starts with a
            // path of its own.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        // The list ends in a newline, so the updater also meets a blank line.
        [Theory]
        [InlineData(false, false, false, false, "Q_1.2.3.4_Setup.exe")]
        [InlineData(true, false, false, false, "Q_0.9.0.0_Setup.exe Q_1.2.3.4_Setup.exe")]
        [InlineData(false, true, false, false, "Q_1.2.3.4_Setup.exe Phoenix_2.0.0.0_Setup.exe")]
        [InlineData(false, false, true, false, "Q_1.2.3.4_Setup.exe Q_1.3.0.0_Debug.exe")]
        [InlineData(false, false, false, true, "Q_0.9.0.0_Setup.exe Q_1.2.3.4_Setup.exe Q_1.3.0.0_Debug.exe Phoenix_2.0.0.0_Setup.exe")]
        public void ListItemsFiltersTheServersList(bool older, bool unqualified, bool debug, bool all, string expected)
        {
            IEnumerable<RemoteItemInfo> items = new Updater().ListItems(new VersionMoniker("1.0.0.0"), older, unqualified, debug, all);
            Assert.Equal(Qualified(expected), string.Join(" ", items.Select(i => i.Filename)));
        }

        [Theory]
        [InlineData("5000\tQ_1.2.3.4_Setup.exe<a href=\"Q_1.2.3.4_Setup.exe\">get</a>", 5000UL, "Q_1.2.3.4_Setup.exe", "1.2.3.4")]
        [InlineData("7\tQ_Setup.exe", 7UL, "Q_Setup.exe", "")]
        public void RemoteItemInfoParsesAListLine(string line, ulong size, string name, string version)
        {
            // A line is a size, a tab and the file name; markup after the name is dropped, and a
            // name with no version gives an empty version.
            RemoteItemInfo item = new RemoteItemInfo(Qualified(line));
            Assert.Equal((size, Qualified(name), version), (item.FileSize, item.Filename, item.Version.ToString()));
        }

        [Fact]
        public async Task DownloadManagerDownloadsTheSelectedItemWithProgress()
        {
            Updater updater = new Updater();
            // RemoteUrl is built from the item selected out of the server's list.
            updater.SelectedItem = updater.List.Single(i => i.Filename == SetupName);
            DownloadManager manager = new DownloadManager();
            List<double> percentages = new List<double>();
            bool complete = false;
            manager.ReportProgress += m => percentages.Add(m.Percentage);
            manager.DownloadComplete += () => complete = true;
            string local = LocalPath();
            await manager.DownloadFileAsync(updater.RemoteUrl, local);
            Assert.True(complete);
            Assert.Equal(Setup, File.ReadAllBytes(local));
            // More than one progress report shows that progress was reported during the transfer,
            // not only at the end.
            Assert.True(percentages.Count > 1);
            Assert.Equal(100, percentages.Last());
        }

        [Fact]
        public async Task DownloadManagerResumesAPartialFile()
        {
            string local = LocalPath();
            // The first 1000 bytes are already on disk, so the result only matches Setup if the
            // rest is appended correctly.
            File.WriteAllBytes(local, Setup.Take(1000).ToArray());
            DownloadManager manager = new DownloadManager();
            string error = null;
            manager.DownloadError += e => error = e;
            await manager.DownloadFileAsync(Updater.GetFileUrl + SetupName, local);
            Assert.Null(error);
            Assert.Equal(Setup, File.ReadAllBytes(local));
        }

        [Theory]
        [InlineData("Q_9.9.9.9_Setup.exe", false)]  // not on the server
        [InlineData("Q_1.2.3.4_Setup.exe", true)]   // Quit during the transfer
        public async Task DownloadErrorEndsAFailedDownload(string name, bool quit)
        {
            DownloadManager manager = new DownloadManager();
            string error = null;
            bool complete = false;
            // When quit is true, the first progress report aborts the transfer.
            manager.ReportProgress += m => { if (quit) manager.AbortDownload(); };
            manager.DownloadError += e => error = e;
            manager.DownloadComplete += () => complete = true;
            await manager.DownloadFileAsync(Updater.GetFileUrl + Qualified(name), LocalPath());
            Assert.NotNull(error);
            // A missing file and an aborted transfer both end with an error and never raise
            // DownloadComplete.
            Assert.False(complete);
        }

        [Fact]
        public void IsTheSameFileChecksTheMD5()
        {
            string local = LocalPath();
            File.WriteAllBytes(local, Setup);
            // The expected checksum is lower-case hex of the file's MD5.
            string md5 = Convert.ToHexStringLower(MD5.HashData(Setup));
            Assert.True(new DownloadManager().IsTheSameFile(md5, local));
            // A truncated file has a different MD5, so the same path no longer matches.
            File.WriteAllBytes(local, Setup.Take(10).ToArray());
            Assert.False(new DownloadManager().IsTheSameFile(md5, local));
        }
    }
}
