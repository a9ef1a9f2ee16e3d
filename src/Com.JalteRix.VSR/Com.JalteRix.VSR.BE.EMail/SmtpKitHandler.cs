/*
 * Keeps at most one MailKit SMTP client, created lazily through the factory and lent to one caller
 * at a time. TryUseSmtp hands it out and sets _inUse; UnuseSmtp clears the flag and stamps
 * _LastSend. CheckCloseConnections shuts the client down once it has been idle for
 * _MAXIDLESECONDS_, so the next borrow opens a fresh one. _Closed is one-way: after TryClose,
 * Close or Dispose no client is lent, and a client still out is closed when it is returned. Field
 * swaps happen under _lockobj, while the slow shutdown runs outside it.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using MailKit.Net.Smtp;
using System;

namespace Com.JalteRix.VSR.BE.EMail
{
//##############################################################
//##############################################################
//##############################################################
  public class SmtpKitHandler: ISmtpKitHandler, IDisposable
  {
    /// <summary>
    /// Example: released at t, a check at t+0.5 s keeps the client and one at t+1.2 s closes it.
    /// </summary>
    private static readonly int _MAXIDLESECONDS_ = 1;
    private ISmtpKitFactory _Factory;
    private bool _Closed;
    //----
    private SmtpClient _SmtpClient;
    /// <summary>
    /// True while a caller holds the client; a second TryUseSmtp then gets null rather than
    /// waiting.
    /// </summary>
    private bool _inUse;
    private DateTime _LastSend = DateTime.Now;
    //
    private object _lockobj = new object();
    //----------------------------------------------------------------------------
    public SmtpKitHandler(ISmtpKitFactory smtpFactory)
        {
          _Factory = smtpFactory;
        }
    //---------------------
    public bool TryClose()
    {
      // Set before the in-use check so that no new borrow starts; if a caller still holds the
      // client, its UnuseSmtp call performs the close.
      _Closed = true;
      if (_inUse)
      {
        Log.Util.Warn("SmtpHandler should close but is still in use!");
        return false;
      }
      this.Close();
      return true;
    }
    //---------------------
    public void Close()
    {
      _Closed = true;
      SmtpClient tmp = null;
      lock (_lockobj)
      {
        // The client is detached under the lock and disconnected outside it, so borrowers are not
        // blocked by a slow QUIT.
        tmp = _SmtpClient;
        _SmtpClient = null;
      }
      if (tmp == null)
        { return; }//nothing more to do...
      Log.Util.DbgAssert(!_inUse, "Unexpected: Smtp handler closed but in use?!");
      using (new RuntimeLogger(Log.Util, "Close SMTP client and all current SMTP connections"))
        { this._CloseConnection(tmp); }
    }
    //---------------------
    public void Dispose()
    {
      _Closed = true;
      Dispose(true);
      GC.SuppressFinalize(this);
    }
        
    //---------------------
    protected virtual void Dispose(bool disposing)
    {
      _Closed = true;
      if (disposing)
      {
        if (_SmtpClient != null)
        {
          SmtpClient tmp = _SmtpClient;
          _SmtpClient = null;
          this._CloseConnection(tmp);
        }
        _Factory = null;
      }
    }
    //---------------------
    public SmtpClient TryUseSmtp()
    {
      // Quick checks without the lock, repeated inside it because another thread may change the
      // state in between.
      if (_Closed)
      { return null; }
      if (_inUse)
      { return null; }
      lock (_lockobj)
      {
        if (_Closed)
        { return null; }
        if (_inUse)
        { return null; }
        if (_SmtpClient == null)
        {
          _SmtpClient = this._CreateConnection();
        }
        // If the factory returns null, nothing is marked in use and the next call tries to create
        // a client again.
        _inUse = (_SmtpClient != null);
        return _SmtpClient;
      }
    }

    //---------------------
    public void UnuseSmtp(SmtpClient client)
    {
      // Closed while the client was lent out: release it and finish the close that TryClose
      // deferred.
      if (_Closed)
      {
        _inUse = false;
        this.Close();
        return;
      }
      Log.Util.DbgAssert(_inUse, "Unexpected: Smtp client released but not in use?!");
      Log.Util.DbgAssert(client == _SmtpClient, "Unexpected Smtp client object released?!");
      lock (_lockobj)
      {
        _inUse = false;
        // The idle time for CheckCloseConnections counts from this release.
        _LastSend = DateTime.Now;
      }
    }

    //---------------------
    public bool CheckCloseConnections()
    {
      // Returns false when closed, when no client exists or while it is lent out; true only when
      // an idle client was shut down.
      if (this._CheckOff() || this._CheckUsed())
      { return false; }
      SmtpClient tmp = null;
      lock (_lockobj)
      {
        if (this._CheckOff() || this._CheckUsed())
        { return false; }
        TimeSpan diff = DateTime.Now - _LastSend;
        if (diff.TotalSeconds < _MAXIDLESECONDS_)
        { return false; }
        tmp = _SmtpClient;
        _SmtpClient = null;
      }
      if (tmp == null)
      { return false; }//nothing more to do...
      using (new RuntimeLogger(Log.Util, "Close SMTP client and all current SMTP connections"))
      { this._CloseConnection(tmp); }
      return true;
    }
    //--------------------------------------------------------------------------
    private bool _CheckOff()
    {
      if (_Closed || (_SmtpClient == null))
      { return true; }
      return false;
    }
    private bool _CheckUsed()
    {
      if (_CheckOff())
      { return false; }
      return _inUse;
    }
    //---------------------
    private SmtpClient _CreateConnection()
    {
      // After Dispose the factory is null, so no client is created or shut down any more.
      if (_Factory != null) { return _Factory.CreateSmtpClient(); }
      return null;
    }
    private void _CloseConnection(SmtpClient client)
    {
      if (_Factory != null) { _Factory.ShutdownSmtpClient(client); }
    }
    //--------------------------------------------------------------------------
  }//eoc
//##############################################################
}//eons
