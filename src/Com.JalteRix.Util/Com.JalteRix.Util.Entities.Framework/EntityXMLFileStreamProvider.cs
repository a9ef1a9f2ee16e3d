/*
 * Maps an EntityXML spec straight to a file path, reading UTF-8 and writing UTF-8 without a byte
 * order mark.
 */
using System.IO;
using System.Text;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// EntityXML in files: the spec is the file path (UTF-8).
    /// </summary>
    public class EntityXMLFileStreamProvider : IEntityXMLStreamProvider
    {
        public TextReader GetEntityXMLStreamToRead(string spec)
        {
            return new StreamReader(spec, Encoding.UTF8);
        }

        public TextWriter GetEntityXMLStreamToWrite(string spec)
        {
            // GetFullPath turns a bare file name into a full path; otherwise GetDirectoryName
            // would return an empty string, which CreateDirectory rejects. The folder is created
            // first so that a save to a new path works.
            var dir = Path.GetDirectoryName(Path.GetFullPath(spec));
            Directory.CreateDirectory(dir);
            // false means no append: an existing file is truncated and rewritten whole.
            return new StreamWriter(spec, false, new UTF8Encoding(false));
        }
    }
}
