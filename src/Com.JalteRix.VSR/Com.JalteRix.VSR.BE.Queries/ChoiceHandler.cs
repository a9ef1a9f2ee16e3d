/*
 * Manages named choice lists kept as UTF-8 .txt files in the choices subfolder of the roaming
 * parameters folder; each file name, minus ".txt", is the choice name. LoadChoiceFiles registers
 * every file found with the choice factory. GetChoice reads a choice's file again on each call,
 * and SetChoice registers a name and rewrites its file. Each line holds either a plain value or,
 * when the choice has a separator, a value and a display text joined by the first separator
 * character.
 */
namespace Com.JalteRix.VSR.BE.Queries
{
    using System.IO;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.VSR.Base.ModelData;
    using Com.JalteRix.VSR.Base.Services;
    using Com.JalteRix.VSR.Base.Settings;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal class ChoiceHandler
    {
        /// <summary>
        /// Roaming parameters folder; every method appends the choices subfolder to it.
        /// </summary>
        private string myChoicesFolder;
        private long myChoiceFileLimit;
        private IChoiceFactory myFactory;
        private ServiceEventLogger myEventlogger;

        public ChoiceHandler( AppEnv env, IChoiceFactory factory, ServiceEventLogger eventlogger = null )
        {
            // The INI limit is in megabytes and is converted to bytes. For example, 5 becomes 5 *
            // 1048576 = 5242880 bytes, compared with the file length before each read.
            myChoiceFileLimit = env.INI.GetLong( AppStrings.INI.General.Section, AppStrings.INI.General.ChoiceFileMaxMB, AppStrings.ChoiceFileMaxMBDefault );
            myChoiceFileLimit *= 1024 * 1024;

            var root = env.GetRoamingDataFolder();
            var prmfolder = Path.Combine( root, AppStrings.DefaultParamsDir );
            myChoicesFolder = prmfolder;

            myFactory = factory;
            myEventlogger = eventlogger;
        }

        /// <summary>
        /// Load all choice files into into.
        /// </summary>
        /// <param name="startup">true if this is the app startup load, false if triggered by external.</param>
        /// <returns>The number of successfully loaded files (admitting empty files); 0 if the choices folder is missing.</returns>
        public int LoadChoiceFiles( bool startup = false )
        {
            // A missing choices folder returns 0 and registers nothing.
            var chwc = Path.Combine( myChoicesFolder, AppStrings.DefaultChoicesDir );
            if ( !Directory.Exists( chwc ) )
            {
                return 0;
            }
            using ( var info = new RuntimeLogger( Log.ASR, "Choice file " + ( startup ? "startup" : "reload" ), logattempt: true ) )
            {
                var chfs = _GetFromFolder( chwc );
                var names = new List<string>();
                foreach ( var cch in chfs )
                {
                    // The name comes from the file name as it is, and GrantChoice sanitizes it
                    // with spaces, commas and semicolons becoming underscores. The full file path
                    // is passed as the choice's info.
                    var chn = _GetNameFromFile( cch.Name );
                    names.Add( chn );
                    var fpt = cch.FullName;
                    this.GrantChoice( chn, fpt ); // directly relate to file
                }
                Log.ASR.InfoFormat( "{0} choice files ({1}): {2}.", chfs.Count, info.Elapsed, string.Join( ",", names ) );
                // Returns the number of .txt files found, whether or not they hold any lines.
                return chfs.Count;
            }
        }

        public int GetChoice( SelectionChoice sel, out IEnumerable<string> values, out IEnumerable<string> displays )
        {
            var chwc = Path.Combine( myChoicesFolder, AppStrings.DefaultChoicesDir );
            // A missing folder yields empty value and display lists and a count of 0 instead of an
            // exception.
            if ( !Directory.Exists( chwc ) )
            {
                displays = values = new string[ 0 ];
                return 0;
            }
            return _ReadFromFile( chwc, sel.ChoiceName, sel.ContentSeparator, out values, out displays );
        }

        /// <summary>
        /// Set a permanent (until restart only) choice, outside of a parameter.
        /// </summary>
        /// <param name="choicename">choice name.</param>
        /// <param name="values">choice contents.</param>
        /// <param name="displays">optional new contents.</param>
        /// <returns>selection choice object.</returns>
        public SelectionChoice SetChoice( string choicename, IEnumerable<string> values, IEnumerable<string> displays )
        {
            // The registered choice may carry a sanitized name, and that name, not the one passed
            // in, decides the file written.
            var sel = GrantChoice( choicename );
            var chwc = Path.Combine( myChoicesFolder, AppStrings.DefaultChoicesDir );
            // Without the choices folder nothing is written, but the choice is still registered.
            // Write failures are logged and not raised.
            if ( Directory.Exists( chwc ) )
            {
                _TryWriteToFile( chwc, sel.ChoiceName, values, sel.ContentSeparator, displays );
            }
            return sel;
        }

        /// <summary>
        /// Grant a choice.
        /// </summary>
        /// <param name="choicename">Identifies the permanent choice, will equal file name.</param>
        /// <param name="info">Info about the choice, may be blank.</param>
        /// <returns>Choice object/selection.</returns>
        public SelectionChoice GrantChoice( string choicename, string info = "" )
        {
            // EXTREMELY uncool, but strip away evil ",; " (which is strongly related to the searchstring/choiceformat)
            var cname = _toValidName( choicename );
            // The factory receives the sanitized name.
            return myFactory.GrantChoice( cname, info );
        }

        private string _toValidName( string name )
        {
            // Trims first, then turns spaces, commas and semicolons into underscores. For example,
            // " My list;a " becomes "My_list_a".
            return name.Trim().Replace( ' ', '_' ).Replace( ',', '_' ).Replace( ';', '_' );
        }

        /// <summary>
        /// Get a list of choice file infos.
        /// </summary>
        /// <param name="dirpath">The folder where provider files live.</param>
        /// <returns>Returns a list of file infos; empty if the path siltently missing or access failed.</returns>
        private List<FileInfo> _GetFromFolder( string dirpath )
        {
            try
            {
                var dir = new DirectoryInfo( dirpath );
                // Only .txt files directly in the folder are listed; subfolders are not searched.
                return dir.GetFiles( "*.txt", SearchOption.TopDirectoryOnly ).ToList();
            }
            catch ( UnauthorizedAccessException uae )
            {
                var msg = string.Format( "Restricted access to choices folder '{0}'!", dirpath );
                Log.ASR.Warn( uae, msg );
                if ( myEventlogger != null )
                    myEventlogger.WParamsParsing( dirpath, ILog.GetInnerExceptionsString( uae ) );
            }

            catch ( DirectoryNotFoundException dnfe )
            {
                var msg = string.Format( "Choices folder missing: '{0}'", dirpath );
                Log.ASR.Warn( dnfe, msg );
                if ( myEventlogger != null )
                    myEventlogger.WParamsParsing( dirpath, ILog.GetInnerExceptionsString( dnfe ) );
            }

            // After an access or missing-folder error has been logged, and passed to the event
            // logger when one was given, an empty list is returned.
            return new List<FileInfo>();
        }

        /// <summary>
        /// Strip path prefix and file type.
        /// </summary>
        /// <param name="filename">File name with extension.</param>
        /// <returns>Core name.</returns>
        private static string _GetNameFromFile( string filename )
        {
            // Cuts the last four characters, the ".txt" extension, so "Colors.txt" gives "Colors".
            return filename.Substring( 0, filename.Length - 4 );
        }

        private static string _GetFileFromName( string name )
        {
            return name + ".txt";
        }

        /// <summary>
        /// Attempt to read a choice file.
        /// </summary>
        /// <param name="folder">folder where to find file; call getChoiceFile to create path and file name.</param>
        /// <param name="choicename">Default choice name; GetChoiceFile</param>
        /// <param name="separator">may be null.</param>
        /// <param name="displays">separated values; may be null.</param>
        /// <returns>Separated lines; not null.</returns>
        private int _ReadFromFile( string folder, string choicename, string separator, out IEnumerable<string> values, out IEnumerable<string> displays )
        {
            // Returns the number of values read; the file name is the choice name plus ".txt".
            var flp = Path.Combine( folder, _GetFileFromName( choicename ) );
            FileInfo fti = null;
            try
            {
                Log.ASR.InfoFormat( "Reading choice '{0}' from file {1}...", choicename, flp );
                fti = new FileInfo( flp );
            }
            catch ( Exception exc )
            {
                var msg = string.Format( "Exception accessing choice file '{0}'", flp );
                Log.ASR.ErrorFormat( exc, msg );
                throw new Exception( msg, exc );
            }
            // Missing files and files over the size limit are logged and thrown as exceptions, so
            // callers must expect failures on read.
            if ( !fti.Exists )
            {
                var msg = string.Format( "Choice file does not exist: {0}", fti.FullName );
                Log.ASR.ErrorFormat( msg );
                throw new Exception( msg );
            }
            if ( fti.Length > myChoiceFileLimit )
            {
                var msg = string.Format( "Choice file too big: {0}", fti.FullName );
                Log.ASR.ErrorFormat( msg );
                throw new Exception( msg );
            }
            try
            {
                // Read errors are rethrown wrapped in an exception that names the file.
                return _SeparateLines( File.ReadAllLines( fti.FullName, Encoding.UTF8 ), separator, out values, out displays );
            }
            catch ( Exception exc )
            {
                var msg = string.Format( "Exception reading choice file '{0}'", fti.FullName );
                Log.ASR.ErrorFormat( exc, msg );
                throw new Exception( msg, exc );
            }
        }

        /// <summary>
        /// Overwrites the whole file. Returns false, after logging, when writing fails.
        /// </summary>
        private bool _TryWriteToFile( string folder, string choicename, IEnumerable<string> choices, string separator, IEnumerable<string> displays )
        {
            var lines = _CompileLines( choices, separator, displays );
            // The lines are counted first so both log messages can report how many choices were
            // involved.
            var cnt = lines.Count();

            var flp = Path.Combine( folder, _GetFileFromName( choicename ) );
            try
            {
                Log.ASR.InfoFormat( "Writing {0} '{1}' choices to {2}...", cnt, choicename, flp );
                File.WriteAllLines( flp, lines, Encoding.UTF8 );
                return true;
            }
            catch ( Exception exc )
            {
                var msg = string.Format( "Error occured writing {0} '{1}' choices to choice file '{2}'.", cnt, choicename, flp );
                Log.ASR.ErrorFormat( exc, msg );
                if ( myEventlogger != null )
                    myEventlogger.EError( exc, msg );
            }
            return false;
        }

        private static IEnumerable<string> _CompileLines( IEnumerable<string> choices, string separator, IEnumerable<string> displays )
        {
            // Without a separator or any display texts, the values are written unchanged, one per
            // line.
            if ( string.IsNullOrEmpty( separator ) || 
                        ( displays == null ) || ( displays.Count() == 0 ) )
                return choices;
            // Only the first character of the separator string is used.
            var sep = separator.First(); // SINGLE(char separator!
            var choi = new List<string>( choices );
            for ( int ct = 0; ct < choi.Count; ct++ )
            {
                // Values beyond the end of the display list pair with an empty display.
                var displ0 = displays.ElementAtOrDefault( ct ) ?? string.Empty;
                var value0 = choices.ElementAt( ct );
                // Empty values are kept as empty lines, without a display.
                if ( !string.IsNullOrEmpty( value0 ) )
                {
                    // SetPrefix joins the value and its display with the separator character;
                    // _SeparateLines reads this back with CheckPrefix.
                    choi[ ct ] = displ0.SetPrefix( value0, sep );
                }
            }
            return choi;
            }

        private static int _SeparateLines( string[] lines, string separator, out IEnumerable<string> values, out IEnumerable<string> displays )
        {
            var displs = new List<string>();
            // Without a separator, blank lines are dropped, kept lines are not trimmed, and no
            // displays are returned.
            if ( string.IsNullOrEmpty( separator ) )
            {
                values = lines.Where( line => !string.IsNullOrWhiteSpace( line ) );
                displays = displs;
                // values is a lazy filter over the array, so Count runs through the lines once
                // here.
                return values.Count();
            }
            var sep = separator.First(); // SINGLE(char separator!
            var chsz = new List<string>();

            for ( int ix = 0; ix < lines.Length; ix++ )
            {
                var line = lines[ ix ];
                // The first part is the value and the second, if any, the display; both are
                // trimmed.
                var elems = line.CheckPrefix( sep );
                var ch = elems[ 0 ].Trim();
                var ds = ( elems.Length < 2 ) ? string.Empty : elems[ 1 ].Trim();
                // always add display String;
                if ( !string.IsNullOrEmpty( ch ) )
                {
                    chsz.Add( ch );
                    displs.Add( ds );
                }
            }
            values = chsz;
            displays = displs;
            return chsz.Count;
        }

    }
}
