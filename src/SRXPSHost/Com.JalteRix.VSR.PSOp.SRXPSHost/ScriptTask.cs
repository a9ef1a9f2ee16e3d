/*
 * Reads the job's request XML, either all of standard input when the first command-line value is
 * STD in any letter case, or the file that value names, and loads its entities into a new
 * EntityContext built on the generated model schema. The out flag tells the caller which of the
 * two sources was read.
 */
using System;
using System.IO;
using System.Text;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost {
    /// <summary>
    /// The job request of the engine: an EntityXML text on stdin ("STD") or in the file named on the command line.
    /// </summary>
    static class ScriptTask {
        public const string STDIN = "STD";

        public static EntityContext ReadInput(CommandLine cmdline, bool debug, out bool decode) {
            string[] values = cmdline.Values();
            // With no command-line value, job is empty, so decode is false and File.ReadAllText
            // gets an empty path and throws an ArgumentException.
            string job = values.Length > 0 ? values[0] : "";
            string xml;
            decode = STDIN.Equals(job, StringComparison.OrdinalIgnoreCase);
            if (decode) {
                using (TextReader reader = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false))) {
                    xml = reader.ReadToEnd();
                }
            }
            else {
                xml = File.ReadAllText(job, Encoding.UTF8);
            }
            Log.JobO.InfoFormat("Read {0} characters of request XML from {1}.", xml.Length, decode ? "STDIN" : job);

            Generated.Register();
            EntityContext ctx = new EntityContext(Generated.ModelSchemaRegistry);
            SerializerXML seri = new SerializerXML(decode ? "StdIN" : job);
            using (TextReader reader = new StringReader(xml)) {
                seri.Open();
                seri.LoadEntities(ctx, reader);
                seri.Close();
            }
            return ctx;
        }
    }
}
