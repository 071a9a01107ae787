// Stand-in for the StandaloneFileBrowser plug-in (SFB): the history page's folder panel, which
// here returns the folder named by the environment variable SFB_FOLDER instead of asking the user.
// Written from that caller.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// The folder in SFB_FOLDER as the one chosen; none (a cancelled panel) when it is unset or
        /// empty.
        /// </summary>
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            string folder = Environment.GetEnvironmentVariable("SFB_FOLDER");
            return string.IsNullOrEmpty(folder) ? new string[0] : new[] { folder };
        }
    }
}
