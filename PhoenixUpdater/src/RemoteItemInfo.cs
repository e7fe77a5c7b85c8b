using System;
using System.Linq;
using SharedLibrary;

namespace PhoenixUpdater
{
    /******************************************************************************************/
    /// <summary>
    /// Information about one file availalble on the update server.
    /// </summary>
    public class RemoteItemInfo
    {
        /******************************************************************************************/
        /// <summary>
        /// The delimiter between file-size and the filename.
        /// </summary>
        public const string FieldSeparator = "\t";
        public const string BeginTag = "<";
        public const string TheWordDebug = "Debug";
        public const string VersionSeparator = "_";
        public const string ExeExtension = ".exe";
        public readonly string[] ProjectQualifiers = new string[] { "LabMaxPro", "LabMax-Pro" };

        /******************************************************************************************/
        //  Properties.
        /******************************************************************************************/
        /// <summary>
        /// The filename with extension. This is the complete URL without the domain and path.
        /// </summary>
        public string Filename { get; protected set; }
        /// <summary>
        /// The version corresponding to this file, taken from between the first two "_" of the filename.
        /// </summary>
        public VersionMoniker Version { get; protected set; }
        /// <summary>
        /// The number of bytes in this file.
        /// </summary>
        public ulong FileSize { get; protected set; }

        /******************************************************************************************/
        /// <summary>
        /// Flag that indicates if the file represents the diagnostic version of this application.
        /// </summary>
        public bool IsDebugVersion{get{return Filename.Contains(TheWordDebug);}}
        /// <summary>
        /// Make sure the filename carries one of the project names, not an old unqualified name.
        /// </summary>
        public bool IsQualified{get{return ProjectQualifiers.Any((s)=>{return Filename.Contains(s);});}}
        /// <summary>
        /// True if this is actually an executable.
        /// </summary>
        public bool IsExecutable{get{return Filename.ToLower().EndsWith(ExeExtension);}}
        /******************************************************************************************/
        /// <summary>
        /// Compare the version of this to the one passed in.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsNewerThan(VersionMoniker other)
        {
            return (other!=null && Version != null &&  Version > other);
        }
        /// <summary>
        /// Compare all the flags once, and decide whether to include this item in the displayed items.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="isOlder"></param>
        /// <param name="isUnqualified"></param>
        /// <param name="isDebug"></param>
        /// <returns></returns>
        public bool MeetsAll(VersionMoniker version, bool isOlder, bool isUnqualified, bool isDebug)
        {
            return (isOlder || IsNewerThan(version)) && (isDebug || !IsDebugVersion) && (isUnqualified || IsQualified);
        }
        /// <summary>
        /// Return a string of tags for the sorting letter to be displayed in the list view.
        /// </summary>
        public string Tags
        {
            get
            {
                string retval = "";
                if (IsDebugVersion) {retval += "D";}
                if(IsQualified) {retval += "Q";}
                if(IsExecutable) {retval += "X";}
                if(IsNewerThan( new VersionMoniker("0.0.1.13"))) {retval += "N";}
                return retval;
            }
        }

        /// <summary>
        /// We'll get a line from the update server list: the file size, a tab, and the filename,
        /// possibly followed by an html anchor tag.
        /// </summary>
        /// <param name="s"></param>
        public RemoteItemInfo(string s)
        {
            s = StripHtmlTag(s).Trim();
            var tokens = s.Split(FieldSeparator[0]);
            Filename = tokens[1];
            Version = new VersionMoniker(ParseVersion(Filename));
            ulong fileSize;
            if(UInt64.TryParse(tokens[0],out fileSize))
            {
                FileSize = fileSize;
            }
        }
        /// <summary>
        /// Find the first occurence of "<" in the string and return the part before it
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StripHtmlTag(string s)
        {
            var posn = s.IndexOf(BeginTag);
            if(posn >= 0)
            {
                return s.Substring(0, posn);
            }
            return s;
        }

        /******************************************************************************************/
        /// <summary>
        /// Parse the version from the filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string ParseVersion(string filename)
        {
            var beginPosn = filename.IndexOf(VersionSeparator);
            var endPosn = filename.IndexOf(VersionSeparator, beginPosn + 1);
            if(beginPosn >= 0 && endPosn >= 0)
            {
                return filename.Substring(beginPosn + 1).Substring(0, endPosn - beginPosn - 1);
            }
            return null;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", FileSize, Filename);
        }
    }
}
