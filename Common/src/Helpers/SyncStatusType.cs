/*
 * Maps the directory/file flag to the one-letter codes "D" and "F" and back.
 */
namespace Common.Helpers
{
    public static class SyncStatusType
    {
        public const string Directory = "D";

        public const string File = "F";

        /// <summary>
        /// The match is exact and case-sensitive, so null or "d" count as files.
        /// </summary>
        public static bool IsDirectory(string type) => Directory.Equals(type);

        public static string Convert(bool isDirectory) => isDirectory ? Directory : File;
    }
}
