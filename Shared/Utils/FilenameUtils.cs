namespace Shared.Utils
{
    public static class FilenameUtils
    {
        /// <summary>
        /// The index of the last '/' or '\', or -1 when there is none.
        /// </summary>
        public static int FindLastSlash(string filename)
        {
            return filename.LastIndexOfAny(new char[] { '/', '\\' });
        }

        public static string SwitchToBackwardSlash(string filename)
        {
            return filename.Replace('/', '\\');
        }

        public static string SwitchToForwardSlash(string filename)
        {
            return filename.Replace('\\', '/');
        }
    }
}
