// Stand-in for SimpleFileBrowser (FileBrowser): no dialog is shown; the load dialog finishes at once with the path that the host or a test put in FileBrowser.NextResult.
using System.Collections;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        public static string NextResult;
        public static bool Success { get; private set; }
        public static string Result { get; private set; }
        public static Filter[] Filters { get; private set; } = new Filter[0];

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) => Filters = filters ?? new Filter[0];

        /// <summary>
        /// Shows no dialog, unlike SimpleFileBrowser, which waits for a user's choice.
        /// </summary>
        public static IEnumerator WaitForLoadDialog(bool folderMode = false, string initialPath = null, string title = "Load", string loadButtonText = "Select")
        {
            Result = NextResult;
            Success = NextResult != null;
            NextResult = null;
            yield break;
        }
    }
}
