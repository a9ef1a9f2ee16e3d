/*
 * Reads and writes a compact text encoding of OEM editions, each with an ID, action, user and
 * end-user limits and a name. The first character of the data is the line separator. The first
 * line starts with the entry separator and holds the schema number, and each later line is one
 * edition. The constructor parses into oemEditions and oemError, SelectEdition looks editions up
 * by ID, and the static Serialize builds the same layout with ';' and '_'.
 */
using System;
using System.Collections.Generic;
using Com.JalteRix.Util.Logging;


namespace Com.JalteRix.VSR.BE.License
{
    internal class LicOEM
    {
        internal static readonly int CurrentSchema = 1; // increment when serialization is changed (so that it doesn't break older AppEngines on parsing)

        internal static readonly char DefaultLineSeparator = ';';
        internal static readonly char DefaultEntrySeparator = '_';
        
        /// <summary>
        /// Stays 0 unless a header line with a non-empty second field is parsed.
        /// </summary>
        internal int schemaVersion { get; private set; }

        internal OEMEdition[] oemEditions { get; private set; }
        

        internal string oemError { get; private set; }


        internal LicOEM(string data)
        {
            oemError = "";
            schemaVersion = 0;
            oemEditions = new OEMEdition[0];

            // Parse OEM data (if it exists)...
            _Parse(data);
        }


        /// <summary>
        /// Returns the first edition with the given ID, so a later duplicate is never found;
        /// returns null when none matches.
        /// </summary>
        internal OEMEdition SelectEdition(int edition)
        {
            foreach (OEMEdition ed in oemEditions)
            {
                if (ed.ID == edition)
                {
                    return ed;
                }
            }

            return null;
        }


        private bool _Parse(string data)
        {
            // Null, empty or one-character data leaves schema 0 and no editions, and sets no
            // error.
            if (string.IsNullOrEmpty(data) || data.Length < 2)
            {
                return false; // cannot-parse-valid-missing
            }

            // Example: ';_1;2_10_5_50_Pro' splits into '_1' and '2_10_5_50_Pro', giving schema 1
            // and edition 2 with limits 10, 5 and 50 and name 'Pro'. Empty pieces from doubled
            // separators are dropped.
            char lineSep = data[0]; // choose 1st of chars to be Line Separator char
            string[] lines = data.Split(new char[] { lineSep }, StringSplitOptions.RemoveEmptyEntries);

            // A header with no edition lines is not parsed either, so schemaVersion stays 0.
            if (lines.Length < 2)
            {
                return false; // cannot-parse-valid-missing
            }

            // A non-numeric schema value makes Int32.Parse throw inside _SetInfo, outside the
            // per-line try, so that exception leaves the constructor.
            char entSep = _SetInfo(lines[0]); // return entry separator, set inner members

            List<OEMEdition> lst = new List<OEMEdition>();
            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    OEMEdition ed = OEMEdition.GetOEMEdition(lines[i], entSep);
                    // An empty ID field becomes 0 and is rejected like any other non-positive ID.
                    if (ed.ID <= 0)
                    {
                        throw new Exception("Invalid Edition ID");
                    }
                    lst.Add(ed);
                }
                catch (Exception e)
                {
                    // Any bad line aborts the whole parse. Here i is the index among the split
                    // lines, so 1 is the first edition. oemEditions stays empty because it is
                    // assigned only after every line succeeds.
                    string innrStr = String.Format("Parsing error in line {0} ('{1}')", i, lines[i]);
                    oemError = ILog.GetInnerExceptionsString(e, innrStr, "", true, false);

                    return false;
                }
            }

            oemEditions = lst.ToArray();

            return true;
        }

        internal static string Serialize(int schema, List<OEMEdition> editions)
        {
            string lineSep = new string(DefaultLineSeparator, 1);
            string entSep = new string(DefaultEntrySeparator, 1);
            // The header is line separator, entry separator and schema, the same layout that
            // _Parse and _SetInfo read back.
            string sch = String.Format("{0}{1}{2}", lineSep, entSep, schema);

            List<string> lines = new List<string>();
            lines.Add(sch);

            foreach (OEMEdition ed in editions)
            {
                lines.Add(ed.Serialize(entSep));
            }

            return String.Join(lineSep, lines);
        }

        private char _SetInfo(string data)
        {
            char entSep = data[0]; // try to parse and extract 1st of chars to be an Entry Separator char

            string[] info = data.Split(new char[] { entSep });

            schemaVersion = 0;
            if (info.Length >= 2 && !string.IsNullOrEmpty(info[1]))
            {
                schemaVersion = Int32.Parse(info[1]);
            }

            return entSep;
        }


        internal class OEMEdition
        {
            public int ID { get; private set; }
            public int ActionLimit { get; private set; }
            public int UserLimit { get; private set; }
            public int EndUserLimit { get; private set; }
            public string OEMEditionName { get; private set; }

            private OEMEdition(int id, int actionlimit, int userlimit, int enduserlimit, string edname)
            {
                ID = id;
                ActionLimit = actionlimit;
                UserLimit = userlimit;
                EndUserLimit = enduserlimit;
                OEMEditionName = edname;
            }

            /// <summary>
            /// The name is written as it is, so it must not contain the separator if it is to
            /// survive a round trip.
            /// </summary>
            public string Serialize(string separator)
            {
                List<string> entries = new List<string>();

                entries.Add(ID.ToString());
                entries.Add(ActionLimit.ToString());
                entries.Add(UserLimit.ToString());
                entries.Add(EndUserLimit.ToString());
                entries.Add(OEMEditionName);

                return String.Join(separator, entries);
            }

            // static methods

            public static OEMEdition GetOEMEdition(string serial, char separator)
            {
                // Fewer than five fields throws an index exception, which _Parse reports as a line
                // error. Fields beyond the fifth are ignored, so a name containing the separator
                // is cut there.
                string[] entries = serial.Split(new char[] { separator });

                int id = String.IsNullOrEmpty(entries[0]) ? 0 : Int32.Parse(entries[0]);
                return GetOEMEdition(id, entries, 1);
            }

            /// <summary>
            /// Empty numeric fields become 0 and an empty name becomes an empty string; start skips
            /// the leading fields, here the ID already read.
            /// </summary>
            public static OEMEdition GetOEMEdition(int id, string[] entries, int start = 0)
            {
                return new OEMEdition(id,
                    String.IsNullOrEmpty(entries[start]) ? 0 : Int32.Parse(entries[start]),
                    String.IsNullOrEmpty(entries[start + 1]) ? 0 : Int32.Parse(entries[start + 1]),
                    String.IsNullOrEmpty(entries[start + 2]) ? 0 : Int32.Parse(entries[start + 2]),
                    String.IsNullOrEmpty(entries[start + 3]) ? "" : entries[start + 3]
                    );
            }
        }
    }
}
