using System.IO;

namespace Com.JalteRix.Util.INI
{
  /// <summary>
  /// Base INI class. Derives from base class "IINI".
  /// </summary>
  public class INIFile : IINI
  {
    /// <summary>
    /// Creates an ini file.
    /// </summary>
    /// <param name="name">Name to associate with this instance.</param>
    /// <param name="comment">Character to indicate a comment.</param>
    public INIFile(string name = "", char comment = '#')
      : base (name, true, '\0')
    { 
      _comment = comment;
    }

    /// <summary>
    /// Parses and loads configuration data from a supplied IO stream class.
    /// </summary>
    /// <param name="stream">The stream containing the ini data. Must normally be in UTF8 format.</param>
    /// <param name="name">Name to associate with this instance.</param>
    /// <param name="comment">Character to indicate a comment.</param>
    public INIFile(Stream stream, string name = "", char comment = '#')
      : this(name, comment)
    {
        // Disposing the StreamReader also closes the caller's stream, so the stream cannot be
        // reused after this constructor returns.
        using (var reader = new StreamReader(stream))
        {
          _loadFromReader(reader);
        }
    }

    /// <summary>
    /// Parses and loads configuration data from a supplied TextReader class.
    /// </summary>
    /// <param name="reader">The TextReader containing the ini data. Must normally be in UTF8 format.</param>
    /// <param name="name">Name to associate with this instance.</param>
    /// <param name="comment">Character to indicate a comment.</param>
    public INIFile(TextReader reader, string name = "", char comment = '#')
      : this(name, comment)
    {
      _loadFromReader(reader);
    }

    // "static method to invoke the Constructor"
    static public INIFile CreateFromString(string inidata, string name = "", char comment = '#')
    {
      // Disposing the StringReader here is fine because the constructor reads every line before it
      // returns.
      using (var reader = new StringReader(inidata))
      {
        return new INIFile(reader, name, comment);
      }
    }

    /// <summary>
    /// Line numbers start at 1. Each LoadLine call gets the value the previous call returned,
    /// starting from an empty string. Empty input loads nothing.
    /// </summary>
    private void _loadFromReader(TextReader reader)
    {
      string prevline = string.Empty;
      string line;
      int linenr = 1;
      while ((line = reader.ReadLine()) != null)
      {
        prevline = LoadLine(line, linenr++, prevline);
      }
    }
  }
}
