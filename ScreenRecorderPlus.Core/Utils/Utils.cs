using System.Collections.Generic;
using System.IO;

namespace ScreenRecorderPlus.Core.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Adds every file under dir, subfolders included. A folder that does not exist yet
        /// (nothing recorded so far) adds nothing.
        /// </summary>
        public static void Director(string dir, List<FileInfo> result)
        {
            if (Directory.Exists(dir))
            {
                result.AddRange(new DirectoryInfo(dir).GetFiles("*", SearchOption.AllDirectories));
            }
        }
    }
}
