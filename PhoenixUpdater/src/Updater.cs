using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SharedLibrary;

namespace PhoenixUpdater
{
    public class Updater
    {
        public const string UpdateRoot = "http://updates.example/";
        public const string LsmDivision = "lsm/";
        public const string ListKey = "list/";
        public const string ListUrl = UpdateRoot + LsmDivision + ListKey;
        public const string GetFileUrl = UpdateRoot + LsmDivision;
        public const char LineSeparator = '\n';
        

        /**********************************************************************************/
        /// <summary>
        /// Each item on the remote list, sorted by version.
        /// </summary>
        public List<RemoteItemInfo> List { get; protected set; }

        /**********************************************************************************/
        /// <summary>
        /// Which item to load from the web.
        /// </summary>
        public RemoteItemInfo SelectedItem { get; set; }

        /**********************************************************************************/
        //  Properties
        /**********************************************************************************/
        /// <summary>
        /// URl of the selected filename on the remote
        /// </summary>
        public string RemoteUrl { get { return GetFileUrl + SelectedItem.Filename; } }
        /**********************************************************************************/
        /// <summary>
        /// Load the list after construction
        /// </summary>
        public Updater()
        {
            // The constructor blocks on a network request, and any exception from the download or
            // from parsing leaves the constructor, so no Updater is created.
            LoadList();
        }

        /**********************************************************************************/
        /// <summary>
        /// Load the list of available software from the remote.
        /// </summary>
        public void LoadList()
        {
            using (WebClient webClient = new WebClient())
            {
                string list = webClient.DownloadString(ListUrl);
                // A new list is assigned only after the download succeeds, but a line that fails
                // to parse leaves it holding only the earlier lines.
                List = new List<RemoteItemInfo>();
                var lines = list.Split(LineSeparator);
                foreach (var line in lines)
                {
                    // Lines split on '\n' keep any '\r', which trimming removes; blank lines, such
                    // as the one after a trailing newline, are skipped.
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    List.Add(new RemoteItemInfo(line.Trim()));
                }

            }
        }

        /**********************************************************************************/
        /// <summary>
        /// Returns the RemoteItemInfo items newer than the given version.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public IEnumerable<RemoteItemInfo> ListNewerThan(VersionMoniker version)
        {
            // The query is lazy, so IsNewerThan runs on enumeration against the list assigned at
            // call time.
            return List.Where((rii) => { return rii.IsNewerThan(version); });
        }
        /// <summary>
        /// Returns a list of RemoteItemInfo selected by the user flags.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="isOlder"></param>
        /// <param name="isUnqualified"></param>
        /// <param name="isDebug"></param>
        /// <param name="isAll"></param>
        /// <returns></returns>
        public IEnumerable<RemoteItemInfo> ListItems(VersionMoniker version, bool isOlder, bool isUnqualified, bool isDebug, bool isAll)
        {
            return List.Where((rii) =>
            {
                // When isAll is set, MeetsAll is never called.
                return isAll || rii.MeetsAll(version, isOlder, isUnqualified, isDebug);
            });
        }
    }
}
