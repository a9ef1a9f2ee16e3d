using System;
using System.IO;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    /// <summary>
    /// The staged copy of a script that is checked out for editing (one per owner, under the checkout folder), which a
    /// staged run executes, and the version history of the library's scripts: a log of their check-ins and, where the
    /// archive setting is on, a copy of each checked-in version (under the archive folder).
    /// </summary>
    public class StageMgr : IStagingMgr {
        private readonly AppEnv _Env;
        /// <summary>
        /// Guards only the history file, and only within this instance.
        /// </summary>
        private readonly object _lockobj = new object();

        public StageMgr(AppEnv env) {
            _Env = env;
        }

        private static string _Safe(string name) {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Replace('\\', '_');
        }

        private string _StagedPath(PSScript script, RequestInfo ReqInfo) {
            // One staged file per owner and script, at <checkout folder>\<owner>\<GUID><script
            // extension>.
            return Path.Combine(_Env.GetCheckoutFolder(), _Safe(ReqInfo.Owner), _Safe(script.GUID) + Path.GetExtension(script.FilePath));
        }

        private string _HistoryPath(PSScript script) {
            return Path.Combine(_Env.GetVersionArchiveFolder(), _Safe(script.GUID) + ".history.txt");
        }

        /// <summary>Copies the library's script into the owner's staging folder (check-out).</summary>
        public void SetStaged(PSScript script, RequestInfo ReqInfo) {
            string staged = _StagedPath(script, ReqInfo);
            Directory.CreateDirectory(Path.GetDirectoryName(staged));
            // Overwrites, so checking out again discards any earlier staged edits by that owner.
            File.Copy(script.FilePath, staged, true);
            Log.ASR.InfoFormat("{0} staged for '{1}': {2}", script, ReqInfo.Owner, staged);
        }

        public bool IsStaged(PSScript script, RequestInfo ReqInfo) {
            return File.Exists(_StagedPath(script, ReqInfo));
        }

        /// <summary>The owner's staged copy of the script, or null if there is none.</summary>
        public string GetStaged(PSScript script, RequestInfo ReqInfo) {
            string staged = _StagedPath(script, ReqInfo);
            return File.Exists(staged) ? staged : null;
        }

        public void ChangeStaged(PSScript script, RequestInfo ReqInfo, byte[] content) {
            // No directory is created here; the owner's folder must already exist from SetStaged.
            File.WriteAllBytes(_StagedPath(script, ReqInfo), content);
        }

        public void RemoveStaged(PSScript script, RequestInfo ReqInfo) {
            string staged = _StagedPath(script, ReqInfo);
            if (File.Exists(staged))
                File.Delete(staged);
        }

        /// <summary>Archives the library's (checked-in) version of the script, if versions are archived.</summary>
        public void ArchiveStaged(PSScript script, RequestInfo ReqInfo) {
            if (!_Env.GetArchiveVersions())
                return;
            // The UTC stamp has one-second resolution. Two archives of the same script within the
            // same second share a name, and the later copy overwrites the earlier one.
            string archive = Path.Combine(_Env.GetVersionArchiveFolder(), string.Format("{0}.{1:yyyyMMddHHmmss}{2}", _Safe(script.GUID), DateTime.UtcNow, Path.GetExtension(script.FilePath)));
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            File.Copy(script.FilePath, archive, true);
        }

        public void AddVersionHistory(PSScript script, RequestInfo ReqInfo, string comment) {
            string history = _HistoryPath(script);
            lock (_lockobj) {
                Directory.CreateDirectory(Path.GetDirectoryName(history));
                // Each line is the time in "u" format, a tab, the owner, a tab and the comment.
                // Line breaks in the comment become spaces so each check-in stays on one line, and
                // a null comment is written as empty.
                File.AppendAllText(history, string.Format("{0:u}\t{1}\t{2}{3}", DateTime.UtcNow, ReqInfo.Owner, (comment ?? "").Replace(Environment.NewLine, " "), Environment.NewLine));
            }
        }

        /// <summary>The script's check-ins, one a line: time, owner, comment.</summary>
        public string GetVersionHistory(PSScript script, RequestInfo ReqInfo) {
            string history = _HistoryPath(script);
            lock (_lockobj)
                return File.Exists(history) ? File.ReadAllText(history) : "";
        }
    }
}
