/*
 * Stores byte or text content as flat files in one configured folder and gives each new file a
 * two-digit month prefix, so that cleanup can later select files by month. Writing, reading,
 * existence checks and removal all resolve a name through _GetBulkFile, which returns null when
 * the folder is missing. Callers then get an empty name, null or false instead of an exception,
 * while I/O errors inside the folder are logged and rethrown. Cleanup moves aged files of the
 * other months into a tmp subfolder, deletes the files found there, and then tries to remove that
 * subfolder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.Util.Logging; // XLogging;
namespace Com.JalteRix.VSR.BE.ResourceMgr {
    /// <summary>
    /// Each instance works on the one folder given at construction; DbgName only tags log lines.
    /// </summary>
    public class BulkMgr : IBulkMgr {

        public string DbgName { get; private set; }
        public string Folder { get; private set; }
        /// <summary>
        /// Relative subfolder under Folder that receives files during Cleanup. Its name does not
        /// match any "NN_*" month pattern, and month scans are top-level only, so its contents are
        /// never picked up as month files.
        /// </summary>
        private string _TmpFolder = "tmp";

        public BulkMgr(string bulkfolder, string dbgname) {
            Folder = bulkfolder;
            DbgName = dbgname;
        }

        /// <summary>
        /// Returns the generated name relative to Folder, not the full path; that name is the key
        /// that HasBulkFile, ReadBulkFile and RemoveBulkFile expect. Returns "" when Folder does
        /// not exist.
        /// </summary>
        public string WriteBulkFile(byte[] content, string ext = null, string basename = null) {

            string filename = _GetBulkFilename(ext, basename);
            string filepath = _GetBulkFile(filename);

            if (string.IsNullOrEmpty(filepath))
                return "";

            Log.ASR.DbgAssertFormat(!File.Exists(filepath), "[{0}] Bulk file '{1}' to write does already exist: {2}", DbgName, filename, filepath);
            try {
                Log.ASR.InfoFormat("[{0}] Storing {1} bytes content to: {2}...", DbgName, content.Length, filename);
                // File.Create truncates an existing file, and the debug assert above only reports
                // it. The same basename and ext written in the same calendar month of any year
                // give the same name and overwrite the old content.
                using (var fs = File.Create(filepath)) {
                    fs.Write(content, 0, content.Length);
                }

            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Error writing bulk file stream to: {1}", DbgName, filepath);
                // Rethrows after logging, so the caller gets the original exception and no file
                // name.
                throw;
            }

            return filename;
        }

        /// <summary>
        /// Encoding.GetBytes emits no byte-order mark, and ReadBulkFile's ReadAllText defaults to
        /// UTF-8, so the same string comes back. A null content throws ArgumentNullException from
        /// GetBytes.
        /// </summary>
        public string WriteBulkFile(string content, string ext = null, string basename = null) {

            byte[] value_bytes = System.Text.Encoding.UTF8.GetBytes(content);
            return WriteBulkFile(value_bytes, ext, basename);
        }

        /// <summary>
        /// Returns false both for a missing folder and for a missing file; callers cannot tell the
        /// two apart.
        /// </summary>
        public bool HasBulkFile(string filename) {
            string filepath = _GetBulkFile(filename);

            if (string.IsNullOrEmpty(filepath))
                return false; // could not access bulk folder

            return File.Exists(filepath);
        }

        /// <summary>
        /// The file can disappear between the Exists check and the read, for example when a
        /// concurrent Cleanup moves it into tmp. That case surfaces as a rethrown exception, not as
        /// null.
        /// </summary>
        public byte[] ReadBulkFileRaw(string filename) {
            string filepath = _GetBulkFile(filename);

            if (string.IsNullOrEmpty(filepath))
                return null; // could not access bulk folder

            if (!File.Exists(filepath))
                return null; // file does not exist

            Log.ASR.InfoFormat("[{0}] Reading content from: {1}...", DbgName, filename);
            try {
                return File.ReadAllBytes(filepath);
            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Error reading bulk file bytes from: {1}", DbgName, filepath);
                throw;
            }
        }

        /// <summary>
        /// Decodes with ReadAllText, which honours a byte-order mark and otherwise assumes UTF-8,
        /// matching the string overload of WriteBulkFile.
        /// </summary>
        public string ReadBulkFile(string filename) {
            string filepath = _GetBulkFile(filename);

            if (string.IsNullOrEmpty(filepath))
                return null; // could not access bulk folder

            if (!File.Exists(filepath))
                return null; // file does not exist

            Log.ASR.InfoFormat("[{0}] Reading content from: {1}...", DbgName, filename);
            try {
                return File.ReadAllText(filepath);
            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Error reading bulk file text from: {1}", DbgName, filepath);
                throw;
            }
        }

        /// <summary>
        /// Returns true only after an actual delete. A missing folder or file gives false, but a
        /// failing delete throws rather than returning false.
        /// </summary>
        public bool RemoveBulkFile(string filename) {
            string filepath = _GetBulkFile(filename);

            if (string.IsNullOrEmpty(filepath))
                return false; // could not access bulk folder

            if (!File.Exists(filepath))
                return false; // file does not exist

            Log.ASR.InfoFormat("[{0}] Removing bulk file: {1}...", DbgName, filename);
            try {
                File.Delete(filepath);
                return true;
            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Error removing bulk file: {1}", DbgName, filepath);
                throw;
            }
        }

        /// <summary>
        /// Checks only the folder and leaves the file's existence to callers. Null is the sentinel
        /// that every public method tests with IsNullOrEmpty.
        /// </summary>
        private string _GetBulkFile(string filename) {
            string folderpath = Folder;
            if (!Directory.Exists(folderpath))
                return null;

            string filepath = Path.Combine(folderpath, filename);
            return filepath;
        }

        /// <summary>
        /// The filename parameter receives the caller's basename. When it is empty a new GUID is
        /// used, and a null ext adds nothing. Example: ext ".json" and no basename in March give
        /// "03_" + GUID + ".json".
        /// </summary>
        private string _GetBulkFilename( string ext, string filename = null) {

            if (string.IsNullOrEmpty(filename)) { // use generic name
                filename = Guid.NewGuid().ToString();
            }

            return _CurrentMonthPrefix + filename + ext;
        }

        /// <summary>
        /// Uses the local-time month at the moment of writing, while Cleanup's age cutoff is
        /// computed in UTC.
        /// </summary>
        string _CurrentMonthPrefix {
            get {
                return _GetMonthPrefix(DateTime.Now.Month); // current month
            }
        }

        string _GetMonthPrefix(int month) {
            // "d2" pads to two digits: month 3 gives "03_" and month 12 gives "12_".
            string month_prefix = month.ToString("d2") + "_";
            return month_prefix;
        }

        /// <summary>
        /// Removes as much oldest data as possible without going too deep into config settings.
        /// We can't remove the entire bulk folder or files that are still in use.
        /// </summary>
        public int Cleanup(int days = 10, int max = 0) {

            // Nothing is moved or deleted when the folder is missing.
            if (!Directory.Exists(Folder))
                return 0;

            int count = 0;

            using (var rt = new Com.JalteRix.Util.Util.RuntimeLogger(Log.ASR, "[{0}] Bulk cleanup...", DbgName)) {
                // 1) create delete-through-tmp folder
                string tmp = Path.Combine(Folder, _TmpFolder);
                // If the tmp subfolder cannot be created, cleanup stops before moving anything.
                if (!_CreateTmp(tmp)) {
                    return 0;
                }

                // 2) determine months to clean
                int current_month = DateTime.Now.Month;
                // The cutoff is in UTC and is compared with CreationTimeUtc. With days = 10, files
                // created within the last ten days are kept.
                DateTime until = DateTime.UtcNow.AddDays(-days);
                if (max <= 0)
                    max = int.MaxValue; // no limit
                // Visits 11 months, from the month after the current one to the month before it,
                // so the current month is never scanned. Example: with current_month 3, i runs
                // from 3 to 13 and (i % 12) + 1 yields 4 to 12, then 1 and 2. The remaining budget
                // max - count is passed on, so the total moved stays at or below max.
                for (int i = current_month; i < current_month + 11; i++) {
                    if (count < max)
                        count += _CleanupMonth((i % 12) + 1, tmp, until, max - count); // index is 1-12; % is 0-11
                }

                // 3) delete the tmp folder to force deletion of any enumerated in use
                Log.ASR.InfoFormat("[{0}] Cleanup: {1} bulk files moved ({2}). Deleting...", DbgName, count, rt.Elapsed);
                // Every top-level file in tmp is handled, including files left over from an
                // earlier run whose tmp removal failed. count is replaced by _DeleteFiles' return
                // value, which becomes the logged figure and the method's result.
                count = _DeleteFiles(tmp);
                // Directory.Delete without recursion fails while anything remains inside. The
                // error is logged and the folder is reused by the next run.
                _DeleteTmp(tmp);
                Log.ASR.InfoFormat("[{0}] Cleanup: {1} bulk files deleted ({2}).", DbgName, count, rt.Elapsed);
            }

            return count;
        }

        /// <summary>
        /// Returns true when tmp already exists or was created. Any failure is logged and turned
        /// into false instead of being thrown.
        /// </summary>
        private bool _CreateTmp(string tmp) {
            try {
                if (!Directory.Exists(tmp)) {
                    Log.ASR.InfoFormat("[{0}] Cleanup: Creating delete-through-tmp subdir '{1}'...", DbgName, _TmpFolder);
                    Directory.CreateDirectory(tmp);
                }
                return true;

            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Error creating delete-through-tmp subdir: {1}", DbgName, tmp);
                return false;
            }
        }

        private bool _DeleteTmp(string tmp) {
            try {
                if (Directory.Exists(tmp)) {
                    Log.ASR.InfoFormat("[{0}] Cleanup: Removing delete-through-tmp subdir '{1}'...", DbgName, _TmpFolder);
                    Directory.Delete(tmp, false);
                }
                return true;
            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Error removing delete-through-tmp subdir: {1}", DbgName, tmp);
                return false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty sequence on any enumeration error; every caller treats
        /// null as nothing to process. Only the top level is listed, so a pattern such as "03_*"
        /// matches names directly under dirpath.
        /// </summary>
        private IEnumerable<FileInfo> _GetFiles(string dirpath, string pattern) {
            DirectoryInfo dir = new DirectoryInfo(dirpath);

            IEnumerable<FileInfo> files = null;
            try {
                files = dir.GetFiles(pattern, SearchOption.TopDirectoryOnly); // don't enumerate subfolders
            } catch (UnauthorizedAccessException e) {
                Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Restricted access to '{1}'", DbgName, dirpath);
            } catch (DirectoryNotFoundException e) {
                Log.ASR.ErrorFormat(e, "[{0}] Cleanup: '{1}' not found", DbgName, dirpath);
            } catch (System.Exception e) {
                Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Error accessing '{1}'", DbgName, dirpath);
            }
            return files;
        }

        /// <summary>
        /// Moving all data of a specified age for a given month to the tmp folder. That month begins with 1.
        /// </summary>
        /// <param name="month">1-12</param>
        private int _CleanupMonth(int month, string tmp, DateTime until, int max) {
            var month_prefix = _GetMonthPrefix(month);
            var files = _GetFiles(Folder, month_prefix + "*");
            if (null == files)
                return 0;

            int count = 0;
            foreach (var d in files) {
                // Stops as soon as this month's share of the overall budget is used up.
                if (count >= max) {
                    return count; // scan no further
                }

                // The "???" placeholder appears in the error log when the failure happens before
                // the name is read.
                string filename = "???";
                try {
                    // Age is judged by creation time, so a file created long ago but rewritten
                    // recently still qualifies.
                    if (d.CreationTimeUtc > until) // file is too new
                        continue;
                    if ((d.Attributes & FileAttributes.Directory) == FileAttributes.Directory) // never delete a folder
                        continue;

                    filename = d.Name;

                    string tmpfile = Path.Combine(tmp, filename);
                    Log.ASR.InfoFormat("[{0}] Cleanup: Moving '{1}'...", DbgName, filename);
                    // FileInfo.MoveTo throws when a file with the same name already sits in tmp.
                    // That file is then logged, skipped and not counted.
                    d.MoveTo(tmpfile);
                    count++;

                } catch (System.Exception e) {
                    // A failure on one file is logged and the scan goes on with the next one.
                    Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Error moving bulk file {1}", DbgName, filename);
                }
            }

            return count;
        }

        /// <summary>
        /// Deletes every top-level file in tmp regardless of age or prefix. Per-file errors are
        /// logged and the loop continues.
        /// </summary>
        private int _DeleteFiles(string tmp) {
            int delCount = 0;

            var delfiles = _GetFiles(tmp, "*");
            if (null == delfiles)
                return 0;

            foreach (var d in delfiles) {
                string filename = "???";
                try {
                    filename = d.Name;
                    Log.ASR.InfoFormat("[{0}] Cleanup: Deleting '{1}'...", DbgName, filename);
                    d.Delete();
                } catch (System.Exception e) {
                    Log.ASR.ErrorFormat(e, "[{0}] Cleanup: Error deleting bulk file {1}", DbgName, filename);
                }
            }

            return delCount;
        }
    }

}
