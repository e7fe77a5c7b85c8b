using System;
using System.IO;

namespace SharedLibrary
{
    /// <summary>
    /// What stands in the way of creating a file at a destination path.
    /// </summary>
    public enum DestinationCreationErrors
    {
        None,
        DestinationFilenameMissing,
        DestinationFolderMissing,
        DestinationFileExists,
        DestinationFolderLockedOrReadOnly,
        DestinationFileLockedOrReadOnly,
    }

    public static class DestinationPathname
    {
        /// <summary>
        /// A path with no folder, or with a folder that does not exist, has its folder missing.
        /// An existing file is reported as locked when it cannot be opened for writing.
        /// </summary>
        public static DestinationCreationErrors Validate(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(Path.GetFileName(path)))
            {
                return DestinationCreationErrors.DestinationFilenameMissing;
            }
            string folder = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return DestinationCreationErrors.DestinationFolderMissing;
            }
            if (File.Exists(path))
            {
                return CanWrite(() => new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None))
                    ? DestinationCreationErrors.DestinationFileExists
                    : DestinationCreationErrors.DestinationFileLockedOrReadOnly;
            }
            // A file that deletes itself on closing tries the folder without leaving a trace.
            string probe = Path.Combine(folder, Path.GetRandomFileName());
            return CanWrite(() => new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                ? DestinationCreationErrors.None
                : DestinationCreationErrors.DestinationFolderLockedOrReadOnly;
        }

        /// <summary>
        /// The first of "name (1).ext", "name (2).ext", ... beside path that does not exist yet.
        /// </summary>
        public static string GenerateUniqueFilename(string path)
        {
            string folder = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(folder, name + " (" + n + ")" + extension);
                if (!File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        private static bool CanWrite(Func<FileStream> open)
        {
            try
            {
                open().Dispose();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
