using System;
using System.IO;

namespace Com.JalteRix.Util.Util {
    public static class DirHelper {
        /// <summary>The file's full path, a relative one taken from the base folder.</summary>
        public static string AsAbsolutePath(string baseDir, string file) {
            // Path.Combine ignores baseDir when file is rooted, so an absolute file only gets
            // normalized.
            return Path.GetFullPath(Path.Combine(baseDir, file));
        }

        /// <summary>The full path of a file beside the program.</summary>
        public static string AsLocalAbsolutePath(string file) {
            return AsAbsolutePath(AppContext.BaseDirectory, file);
        }
    }
}
