/*
 * Declares a store of bulk files under Folder: content is written as bytes or text with an
 * extension and an optional base name, each write returns a string, and files are checked for or
 * read back by file name.
 */
using Com.JalteRix.Util.Timing;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IBulkMgr
    {
        string DbgName { get; }

        string Folder { get; }

        string WriteBulkFile(byte[] content, string ext, string basename = null);

        string WriteBulkFile(string content, string ext, string basename = null);

        bool HasBulkFile(string filename);

        string ReadBulkFile(string filename);

        byte[] ReadBulkFileRaw(string filename);
    }
}
