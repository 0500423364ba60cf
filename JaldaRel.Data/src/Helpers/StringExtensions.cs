namespace JaldaRel.Data.Helpers {
    public static class StringExtensions {
        /// <summary>
        /// Shortens a path longer than maxLength to its start and end around "...", maxLength characters in all
        /// </summary>
        public static string TruncatePath(this string path, int maxLength) {
            if (path == null || path.Length <= maxLength) {
                return path;
            }
            var start = (maxLength - 3) / 2;
            var end = maxLength - 3 - start;
            return path.Substring(0, start) + "..." + path.Substring(path.Length - end);
        }
    }
}
