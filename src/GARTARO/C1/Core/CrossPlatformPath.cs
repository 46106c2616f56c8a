using System;

namespace GARTARO.C1.Core
{
    /// <summary>
    /// A folder path that compares and persists alike on every platform: '\' and '/' are one separator, a trailing one is dropped.
    /// Made relative to the document folder, it is persisted relative to it.
    /// </summary>
    public class CrossPlatformPath
    {
        private readonly bool mIgnoreCase;
        private string mDocumentFolder;

        /// <param name="ignoreCase">Compare the path as a case-insensitive file system (Windows, macOS) does.</param>
        public CrossPlatformPath(string path, bool ignoreCase)
        {
            FullPath = Normalize(path);
            mIgnoreCase = ignoreCase;
        }

        public string FullPath { get; }

        public bool ArePathsEqual(CrossPlatformPath other)
        {
            return other != null && string.Equals(FullPath, other.FullPath, mIgnoreCase || other.mIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        public void MakeRelativeIfPossible(string documentFolder)
        {
            string folder = Normalize(documentFolder);
            if (FullPath.StartsWith(folder + "/", mIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                mDocumentFolder = folder;
            }
        }

        public void GetPersistencyData(out string root, out string name, out string relativePath, out string token, out string volumeKey, out bool isRelative, out string volumeName, out string volumeAttribute)
        {
            isRelative = mDocumentFolder != null;
            root = isRelative ? string.Empty : System.IO.Path.GetPathRoot(FullPath);
            name = root;
            relativePath = FullPath.Substring(isRelative ? mDocumentFolder.Length + 1 : root.Length);
            volumeName = root;
            token = null;
            volumeKey = null;
            volumeAttribute = null;
        }

        private static string Normalize(string path)
        {
            string normalized = path.Replace('\\', '/').TrimEnd('/');
            return normalized.Length == 0 && path.Length > 0 ? "/" : normalized;
        }
    }
}
