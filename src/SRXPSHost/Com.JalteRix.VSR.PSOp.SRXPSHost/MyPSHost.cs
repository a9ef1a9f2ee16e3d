using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;
using System.Threading;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost
{
    /// <summary>
    /// Constants shared by the host, its UI and its raw UI.
    /// </summary>
    internal class MyPSHostConsts
    {
        public MyPSHostConsts()
        {
        }

        public static readonly string ProductName = "ScriptRunner";
        /// <summary>
        /// Yields "ScriptRunner Extended (SRX) PowerShell Host", which is used as both the host
        /// name and the window title.
        /// </summary>
        public static readonly string MyPSHostName = ProductName + " Extended (SRX) PowerShell Host";
        public static readonly int MyPSHostWidth = 200;
        /// <summary>
        /// Fixed height reported by every size property of the raw UI, whatever width is
        /// configured.
        /// </summary>
        public static readonly int MyPSHostHeight = 10000;
        public static readonly string NotImplementedMsg = "The method or operation is not implemented.";
        /// <summary>
        /// Yields "Interactive input is not available for ScriptRunner."
        /// </summary>
        public static readonly string NoInteractiveMsg = string.Format("Interactive input is not available for {0}.", ProductName);
        public static readonly string NoPromptMsg = string.Format("Interactive prompt is not implemented for {0}.", ProductName);
        public static readonly string NotImplLogMsg = "SRXPSHost: not implemented.";
        public static readonly string IgnoredLogMsg = "SRXPSHost: not implemented, ignored.";
    }

    /// <summary>
    /// Settings shared by reference between the host, its UI and its raw UI.
    /// </summary>
    internal class MyPSHostConfig
    {
        public bool Live;
        /// <summary>
        /// The only constructor assigns Version, Width and Live, so these initial values never
        /// survive construction.
        /// </summary>
        public Version Version = new Version(0, 0, 111, 0);
        public int Width = 1000;
        public bool UseWriteHostPrefixes = true;

        public MyPSHostConfig(Version version, int width, bool live)
        {
            Version = version;
            Width = width;
            Live = live;
        }
    }

    /// <summary>
    /// PowerShell host that is specific to SRX, to be
    /// passed into runspaces.
    /// </summary>
    internal sealed class MyPSHost : PSHost, IDisposable
    {
        private MyPSHostConfig _MyCfg;

        /// <summary>
        /// Host UI instance
        /// </summary>
        private MyHostUserInterface myHostUserInterface;

        /// <summary>
        /// culture of the creating thread
        /// </summary>
        private CultureInfo originalCultureInfo =
            System.Threading.Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// UI culture of the creating thread
        /// </summary>
        private CultureInfo originalUICultureInfo =
            System.Threading.Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// instance identifier
        /// </summary>
        private Guid myId = Guid.NewGuid();

        /// <summary>
        /// Initialize the hosting objects. 
        /// </summary>
        public MyPSHost(Version version, int width, bool live)
        {
            _MyCfg = new MyPSHostConfig(version, width, live);
            // The UI and its raw UI are built with the same config instance as the host.
            this.myHostUserInterface = new MyHostUserInterface(_MyCfg);
        }

        public MyPSHost(MyPSHostConfig cfg)
        {
            _MyCfg = cfg;
            // The caller's config object is shared, not copied, so later changes to its Live or
            // Width change output routing and reported sizes for this host and its UI.
            this.myHostUserInterface = new MyHostUserInterface(_MyCfg);
        }

        public void Dispose()
        {
            // Disposing clears the field, so a second Dispose does nothing. After Dispose, UI
            // returns null.
            IDisposable temp = myHostUserInterface;
            if (temp != null) {
                temp.Dispose();
                this.myHostUserInterface = null;
            }
        }

        /// <summary>
        /// The culture to use
        /// </summary>
        public override CultureInfo CurrentCulture
        {
            get
            {
                // Returns the culture captured when the host was constructed, not the culture of
                // whichever thread reads it later.
                return this.originalCultureInfo;
            }
        }

        /// <summary>
        /// The UI culture to use
        /// </summary>
        public override CultureInfo CurrentUICulture
        {
            get
            {
                // Likewise fixed to the UI culture of the constructing thread.
                return this.originalUICultureInfo;
            }
        }

        /// <summary>
        /// Host instance id
        /// </summary>
        public override Guid InstanceId
        {
            get
            {
                // Generated once per instance, so it stays stable for the life of the host.
                return this.myId;
            }
        }

        /// <summary>
        /// Host name
        /// </summary>
        public override string Name
        {
            get
            {
                return MyPSHostConsts.MyPSHostName;
            }
        }

        /// <summary>
        /// UI instance
        /// </summary>
        public override PSHostUserInterface UI
        {
            get
            {
                return this.myHostUserInterface;
            }
        }

        /// <summary>
        /// Version
        /// </summary>
        public override Version Version
        {
            get
            {
                return this._MyCfg.Version;
            }
        }

        /// <summary>
        /// Nested prompts are not supported.
        /// Unimplemented only.
        /// </summary>
        public override void EnterNestedPrompt()
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            // The warning is logged before throwing, so the attempt is recorded even if the caller
            // swallows the exception.
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }

        /// <summary>
        /// Nested prompts are not supported.
        /// Unimplemented only.
        /// </summary>
        public override void ExitNestedPrompt()
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }

        /// <summary>
        /// Notify that an application was started. Unimplemented.
        /// </summary>
        public override void NotifyBeginApplication()
        {
            // Returns without throwing, so a caller that sends this notification is not
            // interrupted.
            Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
        }

        /// <summary>
        /// Notify that an application was stopped. Unimplemented.
        /// </summary>
        public override void NotifyEndApplication()
        {
            Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
        }

        /// <summary>
        /// Exit with an exitcode. Unimplemented only.
        /// </summary>
        public override void SetShouldExit(int exitCode)
        {
            // The exit code is neither recorded nor applied. The call always throws.
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }
    }

    /// <summary>
    /// Hooks the built-in PowerShell output
    /// </summary>
    internal sealed class MyHostUserInterface : PSHostUserInterface, IDisposable
    {
        private MyPSHostConfig _MyCfg;

        /// <summary>
        /// the raw UI part of this host pair.
        /// </summary>
        private MyRawUserInterface myRawUi;

        /// <summary>
        /// Collects the output when live output is enabled.
        /// </summary>
        private PSDataCollection<PSObject> _liveOutput;

        public MyHostUserInterface(MyPSHostConfig cfg)
        {
            _MyCfg = cfg;
            myRawUi = new MyRawUserInterface(_MyCfg);
            // Created even when Live is false. In that case no Write call adds to it, so it stays
            // empty.
            _liveOutput = new PSDataCollection<PSObject>();
        }

        public void Dispose()
        {
            // Clearing the field makes a second Dispose a no-op. After this, LiveOutput returns
            // null.
            IDisposable temp = _liveOutput;
            if (temp != null) {
                temp.Dispose();
                this._liveOutput = null;
            }
        }

        /// <summary>
        /// Consumers read this for host output only when Live is set.
        /// </summary>
        public PSDataCollection<PSObject> LiveOutput
        {
            get { return _liveOutput; }
        }

        /// <summary>
        /// Raw UI of this host
        /// </summary>
        public override PSHostRawUserInterface RawUI
        {
            get { return myRawUi; }
        }

        /// <summary>
        /// Gets user input for a set of fields.
        /// Unimplemented.
        /// </summary>
        public override Dictionary<string, PSObject> Prompt(string caption,
                                                            string message,
                                                            Collection<FieldDescription> descriptions)
        {
            Log.JobO.WarnFormat("{0} ({1}: {2})", MyPSHostConsts.NotImplLogMsg, caption, message);
            // A script that asks for field input fails at this point instead of waiting for an
            // answer. Caption and message are logged first so the failing prompt can be
            // identified.
            throw new NotImplementedException(MyPSHostConsts.NoPromptMsg);
        }

        /// <summary>
        /// Gets user input from a multiple choice list of alternatives.
        /// Unimplemented.
        /// </summary>
        public override int PromptForChoice(string caption,
                                            string message,
                                            Collection<ChoiceDescription> choices,
                                            int defaultChoice)
        {
            Log.JobO.WarnFormat("{0} ({1}: {2})", MyPSHostConsts.NotImplLogMsg, caption, message);
            throw new NotImplementedException(MyPSHostConsts.NoPromptMsg);
        }

        /// <summary>
        /// Gets a credential from the user.
        /// Unimplemented.
        /// </summary>
        public override PSCredential PromptForCredential(string caption,
                                                         string message,
                                                         string userName,
                                                         string targetName)
        {
            // User and target names are logged alongside caption and message. No credential is
            // ever returned.
            Log.JobO.WarnFormat("{0} ({1}: {2}, user: {3}, target: {4})", MyPSHostConsts.NotImplLogMsg, caption, message, userName, targetName);
            throw new NotImplementedException(MyPSHostConsts.NoPromptMsg);
        }

        /// <summary>
        /// Gets a credential from the user.
        /// Unimplemented.
        /// </summary>
        public override PSCredential PromptForCredential(string caption,
                                                         string message,
                                                         string userName,
                                                         string targetName,
                                                         PSCredentialTypes allowedCredentialTypes,
                                                         PSCredentialUIOptions options)
        {

            Log.JobO.WarnFormat("{0} ({1}: {2}, user: {3}, target: {4})", MyPSHostConsts.NotImplLogMsg, caption, message, userName, targetName);
            throw new NotImplementedException(MyPSHostConsts.NoPromptMsg);
        }

        /// <summary>
        /// Gets a line of input from the user.
        /// Unimplemented.
        /// </summary>
        public override string ReadLine()
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            // Throws, so scripts that read from the host stop here instead of blocking.
            throw new NotImplementedException(MyPSHostConsts.NoInteractiveMsg);
        }

        /// <summary>
        /// Gets a line of input from the user as a secure string.
        /// Unimplemented.
        /// </summary>
        public override SecureString ReadLineAsSecureString()
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NoInteractiveMsg);
        }

        /// <summary>
        /// Output the value without a newline.
        /// Used by the PowerShell Write-Host method
        /// </summary>
        /// <param name="value">Value to write to output.</param>
        public override void Write(string value)
        {
            if (_MyCfg.Live) {
                // In live mode this requires that Dispose has not run, since Dispose sets
                // _liveOutput to null. Each call adds its own item with no terminator, so
                // Write("a") then WriteLine("b") yields the items "a" and "b\r\n".
                _liveOutput.Add(new PSObject(value));
            } else {
                // Without live mode, Write and WriteLine both log the value as a separate entry,
                // so the difference between them is lost.
                Log.JobO.Info(value);
            }
        }

        /// <summary>
        /// Output the value with a newline.
        /// Used by the PowerShell Write-Host method
        /// </summary>
        /// <param name="value">Value to write to output.</param>
        public override void WriteLine(string value)
        {
            if (_MyCfg.Live) {
                // The "\r\n" lets a consumer rebuild lines by concatenating the items in order.
                _liveOutput.Add(new PSObject(value + "\r\n"));
            } else {
                Log.JobO.Info(value);
            }
        }

        /// <summary>
        /// Output the value without a newline; colors are ignored.
        /// Used by the PowerShell Write-Host method
        /// </summary>
        /// <param name="foregroundColor">Color of the output.</param>
        /// <param name="backgroundColor">Background color.</param>
        /// <param name="value">Value to write.</param>
        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            // Colors are dropped and the text is routed like a plain Write.
            this.Write(value);
        }

        /// <summary>
        /// Outputs a debug line end of line terminated.
        /// </summary>
        /// <param name="message">Message to output.</param>
        public override void WriteDebugLine(string message)
        {
            // Prefixed lines go through WriteLine, so they follow the same live or log routing.
            // For example, WriteDebugLine("x") in live mode adds "DEBUG: x\r\n".
            this.WriteLine(string.Format(CultureInfo.CurrentCulture, "DEBUG: {0}", message));
        }

        /// <summary>
        /// Outputs an error line end of line terminated.
        /// </summary>
        /// <param name="value">Value to output</param>
        public override void WriteErrorLine(string value)
        {
            this.WriteLine(string.Format(CultureInfo.CurrentCulture, "ERROR: {0}", value));
        }

        /// <summary>
        /// Output an empty line.
        /// </summary>
        public override void WriteLine()
        {
            // In live mode this adds a lone "\r\n". Otherwise it logs an empty string.
            this.WriteLine("");
        }

        /// <summary>
        /// Output one line of text; colors are ignored.
        /// </summary>
        /// <param name="foregroundColor">Color for foreground</param>
        /// <param name="backgroundColor">Color for background</param>
        /// <param name="value">Text to output one line</param>
        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            // Colors are dropped and the text is routed like a plain WriteLine.
            this.WriteLine(value);
        }

        /// <summary>
        /// Logs the progress record.
        /// </summary>
        /// <param name="sourceId">Id of the progress source</param>
        /// <param name="record">Progress record</param>
        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
            // Progress always goes to the log, never to LiveOutput, whatever the Live setting. The
            // record is formatted through its ToString.
            Log.JobO.Info(string.Format(CultureInfo.CurrentCulture, "PROGRESS ({0}): {1}", sourceId, record));
        }

        /// <summary>
        /// Write a verbose line of text to the output.
        /// </summary>
        /// <param name="message">Value to output</param>
        public override void WriteVerboseLine(string message)
        {
            this.WriteLine(string.Format(CultureInfo.CurrentCulture, "VERBOSE: {0}", message));
        }

        /// <summary>
        /// Write a warning line of text to the output.
        /// </summary>
        /// <param name="message">Value to output</param>
        public override void WriteWarningLine(string message)
        {
            this.WriteLine(string.Format(CultureInfo.CurrentCulture, "WARNING: {0}", message));
        }
    }

    /// <summary>
    /// Reports a fixed virtual console sized from the config. Setters are logged and ignored, and
    /// buffer access throws.
    /// </summary>
    internal class MyRawUserInterface : PSHostRawUserInterface
    {
        private MyPSHostConfig _MyCfg;

        public MyRawUserInterface(MyPSHostConfig cfg)
        { 
            _MyCfg = cfg;
        }

        /// <summary>
        /// Buffer sizing
        /// </summary>
        public override Size BufferSize
        {
            get
            {            
                // The setter ignores values, so this always reports the configured width by 10000.
                // For example, width 200 gives 200 x 10000.
                return new Size(_MyCfg.Width, MyPSHostConsts.MyPSHostHeight);
            }
            set
            {
                // Ignored, so a script that resizes the buffer keeps seeing the fixed size.
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Max physical window size
        /// </summary>
        public override Size MaxPhysicalWindowSize
        {
            get
            {
                return new Size(_MyCfg.Width, MyPSHostConsts.MyPSHostHeight);
            } 
        }

        /// <summary>
        /// Max window size
        /// </summary>
        public override Size MaxWindowSize
        {
            get
            {
                return new Size(_MyCfg.Width, MyPSHostConsts.MyPSHostHeight);
            }
        }

        /// <summary>
        /// Window position
        /// </summary>
        public override Coordinates WindowPosition
        {
            get
            {
                // Always the origin, since the setter ignores values.
                return new Coordinates(0,0);
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Window size
        /// </summary>
        public override Size WindowSize
        {
            get
            {
                return new Size(_MyCfg.Width, MyPSHostConsts.MyPSHostHeight);
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Window title
        /// </summary>
        public override string WindowTitle
        {
            get
            {
                return MyPSHostConsts.MyPSHostName;
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }
        /// <summary>
        /// Background color
        /// Unimplemented. Ignore on set. Return default on get.
        /// </summary>
        public override ConsoleColor BackgroundColor
        {
            get
            {
                // Fixed value that setters cannot change.
                return ConsoleColor.White;
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Foreground color
        /// Unimplemented. Ignore on set. Return default on get.
        /// </summary>
        public override ConsoleColor ForegroundColor
        {
            get
            {
                // Fixed value that setters cannot change.
                return ConsoleColor.DarkGray;

            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Cursor position in the output
        /// Unimplemented on get. Ignore on set.
        /// </summary>
        public override Coordinates CursorPosition
        {
            // Reading throws while writing is ignored, so code that saves and later restores the
            // cursor fails at the read.
            get
            {
                Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
                throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Cursor size
        /// Unimplemented. Ignore on set. Return default on get.
        /// </summary>
        public override int CursorSize
        {
            get
            {
                Log.JobO.Info(MyPSHostConsts.NotImplLogMsg);
                // Logged at info level, unlike the members that throw, because a value is still
                // returned.
                return 1;
            }
            set
            {
                Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
            }
        }

        /// <summary>
        /// Whether a key press is available.
        /// Unimplemented.
        /// </summary>
        public override bool KeyAvailable
        {
            get
            {
                Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
                // Throws rather than reporting false, so a script polling for keys fails instead
                // of looping.
                throw new NotImplementedException(MyPSHostConsts.NoInteractiveMsg);
            }
        }

        /// <summary>
        /// Flushes the keyboard input buffer.
        /// Ignored.
        /// </summary>
        public override void FlushInputBuffer()
        {
            // ReadKey and ReadLine always throw, so this host never buffers input and there is
            // nothing to flush.
            Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
        }

        /// <summary>
        /// Gets the buffer contents.
        /// Unimplemented.
        /// </summary>
        public override BufferCell[,] GetBufferContents(Rectangle rectangle)
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }

        /// <summary>
        /// Reads one key press from the command line.
        /// Unimplemented.
        /// </summary>
        /// <param name="options">Desired input</param>
        /// <returns>KeyInfo about the key press return</returns>
        public override KeyInfo ReadKey(ReadKeyOptions options)
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NoInteractiveMsg);
        }

        /// <summary>
        /// Scrolls the buffer contents.
        /// Unimplemented.
        /// </summary>
        public override void ScrollBufferContents(Rectangle source,
                                          Coordinates destination,
                                          Rectangle clip,
                                          BufferCell fill)
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }

        /// <summary>
        /// Sets the buffer contents.
        /// Unimplemented.
        /// </summary>
        public override void SetBufferContents(Coordinates origin, BufferCell[,] contents)
        {
            Log.JobO.Warn(MyPSHostConsts.NotImplLogMsg);
            throw new NotImplementedException(MyPSHostConsts.NotImplementedMsg);
        }

        /// <summary>
        /// Fills a buffer region.
        /// Ignored.
        /// </summary>
        public override void SetBufferContents(Rectangle rectangle, BufferCell fill)
        {
            // Unlike the overload that takes an origin, this one returns without throwing.
            Log.JobO.Info(MyPSHostConsts.IgnoredLogMsg);
        }
    }
}
