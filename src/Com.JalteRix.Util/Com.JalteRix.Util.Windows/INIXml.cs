using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Com.JalteRix.Util.Conversions;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Gets and sets the key and values from a file by implementing the <see cref="Com.JalteRix.Util.INI.IINI"/> interface loaded from an Xml-Stream, -Reader or -File.
    /// </summary>
    /// <remarks>All values in this class are case insensitive.</remarks>
    public class INIXml : IINI
    {
        /// <summary>Xml root element for an xml file in INI-Format</summary>
        private const string XML_ROOT = "INIXml";



        /// <summary>
        /// This creates an INI-Class from an XML-Data-Stream in INI-XML-Format
        /// </summary>
        /// <param name="stream">
        /// The data-stream must be in INIXml-Format. It can be used to create a new Xml-Stream using INIXml.WriteToStream, but you can create a file using just any xml that complies to the structure:<br/>
        /// &lt;INIXml&gt;<br/>
        /// &lt;Section-1&gt;<br/>
        /// &lt;Entry&gt;Value&lt;/Entry&gt;<br/>
        /// &lt;/Section-1&gt;<br/>
        /// &lt;/INIXml&gt;
        /// </param>
        /// <param name="name">The name of the Path or Stream that was INI-Object was initialized with.</param>
        public INIXml(Stream stream, string name = "") : this(name)
        {
            // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
            // reused after construction.
            using (StreamReader reader = new StreamReader(stream)) {
                _loadFromReader(reader);
            }
        } // Constructor

        /// <summary>
        /// This creates an INI-Class from an XML-Data-Stream in INI-XML-Format
        /// </summary>
        /// <param name="reader">
        /// The stream-reader must provide a data-stream that that must be in INIXml-Format. It can be used to create a new Xml-Stream using INIXml.WriteToStream, but you can create a file using just any xml that complies to the structure:<br/>
        /// &lt;INIXml&gt;<br/>
        /// &lt;Section-1&gt;<br/>
        /// &lt;Entry&gt;Value&lt;/Entry&gt;<br/>
        /// &lt;/Section-1&gt;<br/>
        /// &lt;/INIXml&gt;
        /// </param>
        /// <param name="name">The name of the Path or Stream that was INI-Object was initialized with.</param>
        public INIXml(TextReader reader, string name = "") : this(name)
        {
            // The reader is left open here; the caller owns it and disposes it.
            _loadFromReader(reader);
        } // Constructor

        /// <summary>
        /// Creates a new INI-Object based on a string in "INIXml"-format:<br/>
        /// &lt;INIXml&gt;<br/>
        /// &lt;Section-1&gt;<br/>
        /// &lt;Entry&gt;Value&lt;/Entry&gt;<br/>
        /// &lt;/Section-1&gt;<br/>
        /// &lt;/INIXml&gt;
        /// </summary>
        /// <param name="xmldata">The formatted string to initialize the "iniXml"-class.</param>
        /// <param name="name">The initial name of the object</param>
        /// <returns>A new INI-Object based on the xmldata.</returns>
        public static INIXml CreateFromString(string xmldata, string name = "")
        {
            using (StringReader strReader = new StringReader(xmldata))
            {
                // The constructor reads the whole input before the using block disposes the
                // reader, so returning from inside it loses nothing.
                return new INIXml(strReader, name);
            }
        }

        /// <summary>
        /// Creates a new INI-Object based on a string that contains the path and name to a file in "INIXml"-format:<br/>
        /// &lt;INIXml&gt;<br/>
        /// &lt;Section-1&gt;<br/>
        /// &lt;Entry&gt;Value&lt;/Entry&gt;<br/>
        /// &lt;/Section-1&gt;<br/>
        /// &lt;/INIXml&gt;
        /// </summary>
        /// <param name="xmlfile">Path and filename to the INI-Config file in "INIXml"-Format.</param>
        /// <returns>A new INI-Object based with the data from the xmlfile.</returns>
        public static INIXml CreateFromFile(string xmlfile)
        {
            // Encoding.UTF8 is only the fallback; a byte order mark in the file still selects its
            // own encoding.
            using (StreamReader strReader = new StreamReader(xmlfile, Encoding.UTF8))
            {
                return new INIXml(strReader, xmlfile);
            }
        }


        private string _xmlfile { get; set; }

        /// <summary>
        /// This creates an empty INI-Class in INI-XML-Format
        /// </summary>
        /// <param name="name">Empty or the file-path / name of the INI-Xml class object.</param>
        public INIXml(string name) : base(name)
        {
            Name = name;
        } // Constructor

        private void _loadFromReader(TextReader input)
        {
            XmlTextReader reader = new XmlTextReader(input);
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched while parsing.
            reader.XmlResolver = null;

            // Both names carry over between nodes, so a value is filed under the most recent
            // section and key seen. For example, <A><B>x</B></A> inside the root adds A/B = x.
            string currentSegment = String.Empty;
            string currentKey = String.Empty;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.
                        // Depth 0 is the root, 1 a section and 2 a key. Deeper elements are
                        // skipped, and attributes are read only on section elements.
                        if (reader.Depth == 0)
                        {
                            // This is the root element that encloses all else, it can be any name
                            Name = reader.Name;
                        }
                        else if (reader.Depth == 1)
                        {
                            // Is an element inside the root element
                            // These are ALL INI-Segments!
                            currentSegment = reader.Name;

                            // So there may be attributes attached to segments
                            while (reader.MoveToNextAttribute())
                            {
                                // we simply add them like any other value ...
                                _addEntry(currentSegment, reader.Name, reader.Value);
                            }
                        }
                        else if (reader.Depth == 2)
                        {
                            // We are inside a segment
                            // These are ALL INI-Keys!
                            currentKey = reader.Name;
                        }
                        break;
                    // Text sits one level below its element, so a key's value arrives at depth 3.
                    // An empty key such as <Entry/> yields no Text node and adds no entry.
                    // Indentation arrives as Whitespace nodes, which no case matches.
                    case XmlNodeType.Text:
                        if (reader.Depth == 3)
                        {
                            // We are inside a key, the text is a value
                            _addEntry(currentSegment, currentKey, reader.Value);
                        }
                        else
                        {
                            Log.Util.WarnFormat("Ignoring unbound text in INI-XML '{0}' line {1}: {2}", _xmlfile, reader.LineNumber, reader.Value);
                        }
                        break;
                    case XmlNodeType.Attribute:
                        Log.Util.WarnFormat("Ignoring attribute in INI-XML '{0}' line {1}: {2}", _xmlfile, reader.LineNumber, reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the number of key elements written. The root is always INIXml whatever Name
        /// holds. Section and key names become element names, so a name that is not a valid XML
        /// name makes XElement throw an XmlException.
        /// </summary>
        private int _writeToWriter(TextWriter writer)
        {
            int count = 0;

            // Create Root-Element
            XElement root = new XElement(XML_ROOT);

            // Process Segments
            foreach (string section in _data.Keys)
            {
                // Create Section-Element
                IDictionary<string, string> sectionData = _data[section];
                XElement xsection = new XElement(section);
                // Entries that were read from section attributes are written back as child
                // elements, not attributes.
                root.Add(xsection);

                // Process Keys and Values
                foreach (string key in sectionData.Keys)
                {
                    // Create key/value-Element
                    string value = sectionData[key].Replace("\0", @"\0");
                    // NUL is not allowed in XML, so it was replaced above by the two characters
                    // \0. The loader does not turn them back.
                    xsection.Add(new XElement(key, value));
                    count++;
                }
            }


            // Save the whole xml to the writer
            root.Save(writer);
            return count;
        }

        /// <summary>
        /// Dumps the whole data in asset into a file in INIXml-Format.
        /// </summary>
        /// <param name="xmlfile">Filename for the resulting file.</param>
        /// <returns>The number of keys written.</returns>
        public int WriteToFile(string xmlfile)
        {
            int count = 0;

            // Passing false overwrites an existing file instead of appending, and Encoding.UTF8
            // writes a byte order mark.
            using (StreamWriter streamWriter = new StreamWriter(xmlfile, false, Encoding.UTF8))
            {
                count = _writeToWriter(streamWriter);
            }
            return count;
        }

        /// <summary>
        /// Dumps the whole data in asset into a string in INIXml-Format.
        /// </summary>
        /// <returns>A string with all data in the INIXml-Format.</returns>
        public string WriteToString()
        {
            StringBuilder sb = new StringBuilder();
            // StringWriter reports UTF-16, so the XML declaration in the returned string names
            // utf-16.
            using (StringWriter strWriter = new StringWriter(sb))
            {
                _writeToWriter(strWriter);
            }
            // Disposing the StringWriter leaves the StringBuilder intact, so it can still be read
            // here.
            return sb.ToString();
        }
    } // class INIXml
} // namespace Com.JalteRix.Util.Windows
