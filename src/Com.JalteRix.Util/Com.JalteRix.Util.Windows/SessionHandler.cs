/*
 * Holds credentials and lends out a single SMTP client. CItemSimple stores a target, a user and a
 * password kept as a private SecureString copy. SmtpHandler creates one SmtpClient through its
 * factory when first asked and lends it to one caller at a time: TryUseSmtp hands the client out
 * and UnuseSmtp takes it back. CheckCloseConnections disposes the client after at least a second
 * of idleness, and TryClose, Close and Dispose shut the handler down. SmtpHandlerHolder wraps one
 * such borrow, and its LeaveNotify returns the client.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

using System;
using System.Security;
using System.Security.Cryptography;

namespace Com.JalteRix.Util.Windows
{
    public class CItemSimple : CItem, IDisposable
    {
        #region Constructors
        public CItemSimple(string target, string user, SecureString pwd)
        {
            TargetName = target;
            UserName = user;
            LastChanged = DateTime.Now;
            Password = pwd;
        }

        /// <summary>
        /// The target, user, password and ValidUntil are copied from item, but LastChanged is set
        /// to now. A null item gives empty strings and no password.
        /// </summary>
        public CItemSimple(CItem item = null)
            : this(item != null ? item.TargetName : "", item != null ? item.UserName : "", item != null ? item.Password : null)
        {
            if (item != null)
            {
                this.ValidUntil = item.ValidUntil;
            }
        }

        public static CItem Duplicate(CItem other)
        {
            // Null input returns null; otherwise the item's own Copy decides what the duplicate
            // contains.
            if (other == null) return other;
            return other.Copy();
        }
        #endregion

        #region Base Data

        public string TargetName { get; set; }
        public string UserName { get; set; }
        public DateTime LastChanged { get; internal set; }
        public DateTime ValidUntil { get; set; }

        protected SecureString _pwd;
        public SecureString Password
        {
            get
            {
                // Each read returns a new copy, which the caller then owns.
                return _pwd == null ? null : _pwd.Copy();
            }
            set
            {
                // The previous copy is disposed before it is replaced. The value passed in is
                // copied, so it stays the caller's to dispose.
                if (_pwd != null && _pwd != value)
                    _pwd.Dispose();

                if (value == null)
                    _pwd = null;
                else
                    _pwd = value.Copy();
            }
        }

        public void ClearPassword()
        {
            // This leaves an empty password rather than null, so Length is 0 and IsEmpty is true.
            Password = new SecureString();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Only the password is checked; the target and user play no part.
        /// </summary>
        public bool IsEmpty()
        {
            return (Length == 0);
        }
        public virtual int Length
        {
            get { return _pwd == null ? 0 : _pwd.Length; }
        }

        public virtual CItem Copy()
        {
            return new CItemSimple(this);
        }

        public virtual void Clear()
        {
            this.UserName = string.Empty;
            this.TargetName = string.Empty;
            this.LastChanged = DateTime.Now;
            this.ValidUntil = new DateTime();
            this.ClearPassword();
        }
        #endregion

        #region IDisposable Members
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        protected virtual void Dispose(bool disposing)
        {
            // This flag makes Clear run at most once, however often Dispose is called.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Clear();
                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }
        #endregion

    }


    public class SmtpHandlerHolder : SectionGuard
    {
        #region Member

        ISmtpHandler _SMTP;
        System.Net.Mail.SmtpClient _Client;

        #endregion

        #region Constructor

        public SmtpHandlerHolder(ISmtpHandler smtp)
        {
            _SMTP = smtp;
        }

        public System.Net.Mail.SmtpClient GetSmtpClient()
        {
            Log.Util.Info("Using SMTP client...");
            // This returns null when the handler is closed, already lent out or unable to create a
            // client. A second call on the same holder therefore gets null, while _Client keeps
            // the first client.
            var SMTP = _SMTP.TryUseSmtp();
            if (SMTP != null)
                _Client = SMTP;
            return SMTP;
        }

        #endregion

        #region Overrides of SectionGuard

        protected override void LeaveNotify(TimeSpan duration)
        {
            // Only a client that was actually obtained is given back. Clearing both fields makes a
            // later call do nothing.
            if (_SMTP != null && _Client != null)
            {
                Log.Util.InfoFormat("...releasing SMTP client ({0})", duration);
                _SMTP.UnuseSmtp(_Client);
            }
            _Client = null;
            _SMTP = null;
        }

        #endregion
    }


    public class SmtpHandler : ISmtpHandler, IDisposable
    {
        #region Constructor / Destructor
        public SmtpHandler(ISmtpFactory smtpFactory)
        {
            _Factory = smtpFactory;
        }

        public bool TryClose()
        {
            // The handler is marked closed first, so no new TryUseSmtp succeeds. If the client is
            // lent out, disposal waits for UnuseSmtp, which calls Close when it sees the flag.
            _Closed = true;

            if (_inUse)
            {
                Log.Util.Warn("SmtpHandler should close but is still in use!");
                return false;
            }
            else
            {
                Close();
                return true;
            }
        }

        public void Close()
        {
            _Closed = true;

            IDisposable resource = null;
            // The client and factory are detached under the lock and the client is disposed
            // outside it. With the factory gone, no new client can be created afterwards.
            lock (_lockobj)
            {
                resource = _SmtpClient;
                _SmtpClient = null;
                if (_Factory != null)
                    _Factory = null;
            }


            if (resource != null)
            {
                Log.Util.DbgAssert(!_inUse, "Unexpected: Smtp handler closed but in use?!");

                using (new RuntimeLogger(Log.Util, "Close SMTP client and all current SMTP connections", true))
                { _CloseConnection(resource); }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _Closed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _Closed = true;
            if (disposing)
            {
                if (_SmtpClient != null)
                {
                    var tmp = _SmtpClient;
                    _SmtpClient = null;
                    _CloseConnection(tmp);
                }

                _Factory = null;
            }
        }

        #endregion

        #region ConnectionHandling

        public System.Net.Mail.SmtpClient TryUseSmtp()
        {
            // The checks run once without the lock as a quick exit, then again inside it, so two
            // concurrent callers cannot both receive the client.
            if (_Closed) return null;
            if (_inUse) return null;

            lock (_lockobj)
            {
                if (_Closed) return null;
                if (_inUse) return null;

                if (_SmtpClient == null) _SmtpClient = _CreateConnection();
                // _inUse becomes true only when a client exists. A missing factory or a null
                // factory result leaves it false, and the method returns null.
                _inUse = (_SmtpClient != null);

                return _SmtpClient;
            }
        }

        public void UnuseSmtp(System.Net.Mail.SmtpClient client)
        {
            // This is where a close deferred by TryClose finally disposes the client. _inUse is
            // cleared before Close, so the not-in-use assertion in Close holds.
            if (_Closed)
            {
                _inUse = false;
                Close();
                return;
            }

            Log.Util.DbgAssert(_inUse, "Unexpected: Smtp client released but not in use?!");
            Log.Util.DbgAssert(client == _SmtpClient, "Unexpected Smtp client object released?!");
            lock (_lockobj)
            {
                _inUse = false;
                // This release time starts the idle period that CheckCloseConnections measures.
                _LastSend = DateTime.Now;
            }
        }

        public bool CheckCloseConnections()
        {
            // This returns false when the handler is closed, has no client or has lent the client
            // out. The same test is repeated under the lock before anything is detached.
            if (_CheckOff() || _CheckUsed()) return false;

            IDisposable resource = null;

            lock (_lockobj)
            {
                if (_CheckOff() || _CheckUsed()) return false;

                var lastUsed = (DateTime.Now - _LastSend);
                // With _MAXIDLESECONDS_ at 1, a client released 0.6 s ago is kept and the method
                // returns false. A client released 1.2 s ago is disposed and the method returns
                // true, and the next TryUseSmtp creates a fresh client.
                if (lastUsed.TotalSeconds < _MAXIDLESECONDS_) return false;
                resource = _SmtpClient;
                _SmtpClient = null;
            }

            if (resource != null)
            {
                using (new RuntimeLogger(Log.Util, "Close SMTP client and all current SMTP connections", true))
                { _CloseConnection(resource); }
            }
            else
                return false;

            return true;
        }

        private bool _CheckOff()
        {
            if (_Closed || (_SmtpClient == null))
                return true;
            return false;
        }

        private bool _CheckUsed()
        {
            if (_CheckOff())
                return false;

            return _inUse;
        }

        private System.Net.Mail.SmtpClient _CreateConnection()
        {
            if (_Factory != null)
                return _Factory.CreateSmtpClient();
            return null;
        }

        private static void _CloseConnection(IDisposable resource)
        {
            resource.Dispose();
        }

        #endregion

        #region Member
        static readonly int _MAXIDLESECONDS_ = 1;

        private System.Net.Mail.SmtpClient _SmtpClient;
        private bool _inUse;
        private ISmtpFactory _Factory;
        private bool _Closed;

        DateTime _LastSend = DateTime.Now;
        object _lockobj = new object();
        #endregion
    }
}
