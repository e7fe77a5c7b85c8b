using System;

namespace SharedLibrary
{
    /// <summary>
    /// A dotted version such as "0.0.1.13", as written in the updater's command line and in the
    /// names of the files on the update server. Text that is not a version is kept for display but
    /// is neither older nor newer than any version.
    /// </summary>
    public class VersionMoniker
    {
        private readonly string text;
        private readonly Version version;

        public VersionMoniker(string text)
        {
            this.text = text;
            Version.TryParse(text, out version);
        }

        public static bool operator >(VersionMoniker left, VersionMoniker right)
        {
            return Comparable(left, right) && left.version > right.version;
        }

        public static bool operator <(VersionMoniker left, VersionMoniker right)
        {
            return Comparable(left, right) && left.version < right.version;
        }

        private static bool Comparable(VersionMoniker left, VersionMoniker right)
        {
            return left?.version != null && right?.version != null;
        }

        public override string ToString()
        {
            return version != null ? version.ToString() : text ?? "";
        }
    }
}
