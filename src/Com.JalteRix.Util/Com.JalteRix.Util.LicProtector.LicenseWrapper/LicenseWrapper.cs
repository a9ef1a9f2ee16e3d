using System;
using System.Collections.Generic;
using System.Security;
using System.Diagnostics;
using System.IO; // for File()
using LicProtector;
using System.Runtime.InteropServices; // for Marshal
using JalteRix.SharedComponents.Security;

namespace Com.JalteRix.Util.LicProtector.LicenseWrapper
{
  /// <summary>
  /// Object is used to deal with LicProtector
  /// </summary>
  public partial class LicenseWrapper : IDisposable
  {
    #region Constants

    private const String NO_COPYPROTECTION_CODE = "B3F5AA23";
 
    #endregion


    #region Nested Structs / Classes

    private enum WebActivation
    {
      None = 0,
      Required,
      Done,
      Erroneous
    }

    private enum ActivationStateAfterCPon
    {
      Unchanged             = 0,
      RequiredRemovedNo     = 1,
      DoneRemovedNo         = 2,
      RequiredUnchangedNo   = 9,
      DoneUnchangedNo       = 10,
      RequiredRemovedYes    = 17,
      DoneRemovedYes        = 18,
      RequiredUnchangedYes  = 25,
      DoneUnchangedYes      = 26,
      RequiredRemovedUnchanged = 33,
      DoneRemovedUnchanged  = 34,
      RequiredUnchangedUnchanged = 41,
      DoneUnchangedUnchanged = 42,
      Undefined             = 63,
    }
    
    private enum Workflow
    {
      Evaluation = 1,
      NoEvaluation = 2,
      EvalNoActivation = 3
    }

    public enum ModuleType
    {
      Unknown = 0,
      User = 1,
      Computer = 2,
      Counter = 3,
      OnOff = 4,
      Item = 5,
      Concurrent = 6
    }

    // Additional result states to handle extended results from functions.
    public enum FunctionResults
    {
      None = 0,

      IsTrue = 1,
      IsFalse = 2,
      
      ModuleNotExists = 100,
      LicenseExpired = 101,
      DemoLicenseExpired = 102,
      NoOnlineConnection = 103,
      NoFreeLicense = 104,
      KeyAlreadyUsed = 105,
     
      ErrorOccured = 99999
    }

    /// <summary>
    /// Module verification states
    /// </summary>
    public enum Verification
    {
      Off = 0,
      Ongoing,
      Frozen,
      Deactivated,

      // If this is returned then license is not setup to use verification
      Unknown
    }

    public enum ModuleState
    {
      Error = 0,
      Demo,
      On,
      Off,
      Expired
    }
    #endregion

    #region Private Member Variables

    private readonly SecureString _rKey;
    private readonly string _path;
    private string _lastError;
    private bool _disposed = false;
    private LicProtectorEXE510 _license = null;
    private TraceSource _traceSrc;

    #endregion

    #region Properties

    /// <summary>
    /// Keeps the last set error.
    /// </summary>
    public string LastError
    {
      private set
      {
        _lastError = value;
        // Every assignment is traced at Error level, including resets to empty.
        TraceEvent( TraceEventType.Error, 0, _lastError);
      }

      get
      {
        return _lastError;
      }
    }
    #endregion

    #region ctor /dtor

    /// <summary>
    /// Constructor, accepts secured read key.
    /// </summary>
    /// <param name="readKey">License read key.</param>
    /// <param name="licensePath">License file path.</param>
    public LicenseWrapper( SecureString readKey, string licensePath )
    {
      _path = licensePath;
      _rKey = readKey;
      // Both constructors only store the path and the key; the file is not opened until the first
      // call that needs it, through Init() or any other member.
      LastError = String.Empty;
    }
    
    public LicenseWrapper( SecureString readKey, string licensePath, TraceSource traceSource )
    {
      _path = licensePath;
      _rKey = readKey;
      LastError = String.Empty;
      _traceSrc = traceSource;
    }

    #endregion

    #region Private Instance Functions

    /// <summary>
    /// Close license and set license object to null.
    /// </summary>
    private bool _CloseLicense()
    {
      bool bRetValue = false;

      try
      {
        // check, if the license is already open
        if( _license != null )
        {
          // close license
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).Quit();
          if( status == LPStatusEXE510.lpLicSuccess )
          {
            // free resource
            if( 0 == Marshal.FinalReleaseComObject( _license ) )
            {
              TraceEvent(TraceEventType.Verbose, 0, "Closed LicProtector.");
              _license = null;
              bRetValue = true;
              
            }
            
            else 
              LastError = "ReleaseComObject failed.";
          }
          else
          {
            _SetError( status );
          }
        }
        else // license is not available
        {
          // Closing with no instance is treated as success, so Dispose can run more than once.
          bRetValue = true;
          TraceEvent(TraceEventType.Verbose, 0, "LicProtector is already closed.");
        }
      }
      catch (Exception e)
      {
        LastError = e.Message;
      }

      return bRetValue;
    }

    /// <summary>
    /// Opens the specified license.
    /// </summary>
    /// <returns></returns>
    private bool _OpenLicense()
    {
      bool bRetValue = false;

      // is there an instance of license?
      if( _license == null )
      {
        try
        {
          // check, if the license file exists at the specified path
          if (!File.Exists(_path) )
          {
            LastError = String.Format("License File does not exist. File: {0}", _path);
          }
          else
          {
            // create instance of license object
            _license = new LicProtectorEXE510();
            ((LicProtectorEXE510)_license).SetLogging( false , String.Empty);

            // license has been found, so we can set some needed values
            SetCheckSystemDate(true);

            // prepare to open license
            IntPtr ptr = Marshal.SecureStringToBSTR(_rKey);
            LPStatusEXE510 status;
            
            // The read key is passed through ASSpellCheck.GetSpell before PrepareAdvanced; only
            // lpLicencePassed counts as opened.
            status = ((LicProtectorEXE510)_license).PrepareAdvanced(_path, ASSpellCheck.GetSpell( Marshal.PtrToStringBSTR(ptr)));
            // The BSTR holds the read key as plain text, so it is zeroed and freed as soon as
            // PrepareAdvanced has returned.
            Marshal.ZeroFreeBSTR(ptr);
            if( status != LPStatusEXE510.lpLicencePassed )
            {
              _SetError( status );
            }
            else
            {
              bRetValue = true;
              TraceEvent(TraceEventType.Verbose, 0, "LPStatus: {0}", status);
            }

          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
          bRetValue = false;
        }
      }
      else
      {
        // Any existing instance counts as open and is reused as is; PrepareAdvanced is not run
        // again.
        bRetValue = true;
      }

      return bRetValue;
    }

    /// <summary>
    /// Setup error from license.
    /// </summary>
    /// <param name="error">Status received from license.</param>
    private void _SetError( LPStatusEXE510 error )
    {
      // Unlike the LastError setter, this needs a live _license because the message text comes
      // from GetErrorMessage; the status name is appended, as in "<message> lpLicenceExpired".
      _lastError = ((LicProtectorEXE510)_license).GetErrorMessage( error ) +
        String.Format(" {0}", error);
      TraceEvent(TraceEventType.Error, 0, "LPStatus: {0}", error);
      TraceEvent(TraceEventType.Error, 0, _lastError);
    }

    /// <summary>
    /// Read serial number from the specified module.
    /// </summary>
    /// <param name="license">Assuming instance of license, 
    /// cannot be null.</param>
    /// <param name="moduleID">moduleID to retrieve S/N from</param>
    /// <returns></returns>
    private string _GetSerial( object license, string moduleID )
    {
       return ((LicProtectorEXE510)license).GetSerial( moduleID );
    }
    
    /// <summary>
    /// Retrieved token's value. Token valid values are;
    /// LVA
    /// LVM
    /// LVC
    /// LVN
    /// SNR
    /// LTY
    /// One must also have called OpenLicense() first.
    /// </summary>
    /// <param name="moduleId">Moduleid string as registered in license, eg. ERROR TRIAGING</param>
    /// <param name="token">Valid token value.</param>
    /// <returns>Token value if succeded, always null if failed.</returns>
    public string GetToken( string moduleID, string token )
    {
      // Null is returned on any failure, and also for a blank token, which is rejected without
      // touching LastError.
      string tokenValue = null;

      if( _OpenLicense() )
      {
        try
        {
          if( !String.IsNullOrWhiteSpace( token ) )
          {
            tokenValue = ((LicProtectorEXE510)_license).GetVal(moduleID, token);
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }


      return tokenValue;
    }

    private bool SetCheckSystemDate(bool OnOff)
    {
      if (_OpenLicense())
      {
        try
        {
          ((LicProtectorEXE510)_license).CheckSysdateChanged = OnOff;
        }
        catch (Exception ex)
        {
          LastError = ex.Message;
        }

      }

      return false;
    }

    /// <summary>
    /// Trace hook for the trace source; messages are currently not written.
    /// </summary>
    /// <param name="type">TraceEventType</param>
    /// <param name="id">trace event ID</param>
    /// <param name="msg">Message to log</param>
    /// <param name="args">objects to format into message.</param>
    private void TraceEvent( TraceEventType type, int id, string msg, params object[] args )
    {
    }

    #endregion

    #region Public Instance Functions

    /// <summary>
    /// Open license and do internal preparations needed
    /// </summary>
    /// <returns>True if succeeded.</returns>
    public bool Init()
    {
      return _OpenLicense();
    }

    /// <summary>
    /// Standard Dispose Implementation
    /// </summary>
    public void Dispose()
    {
      TraceEvent(TraceEventType.Verbose, 0, "LicWrapper::Dispose()");

      Dispose( true );

      // The finalizer is suppressed only after the license was actually closed.
      if( _disposed )
        GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Virtual Dispose Implementation
    /// </summary>
    /// <param name="disposing">If called from Dispose() then true else false</param>
    protected virtual void Dispose( bool disposing )
    {
      if( !_disposed )
      {
        try
        {
          // _disposed is set only when the close succeeded, so a failed close leaves a later
          // Dispose free to try again.
          if( _CloseLicense() )
          {
            _disposed = true;
          }
        }
        catch (Exception e)
        {
          TraceEvent(TraceEventType.Error, 0, "LicWrapper::Dispose() - {0}", e.Message);
        }

      }
    }

    /// <summary>
    /// Resets LastError variable
    /// </summary>
    public void ResetLastError()
    {
      LastError = String.Empty;
    }

    /// <summary>
    /// Retrieves number of remaining days for the specified module.
    /// int.MaxValue is returned if there is unlimited days left.
    /// Returns -1 if the module is off, -2 if expired, -3 if the demo expired
    /// and int.MinValue on error.
    /// </summary>
    /// <param name="moduleID">Unique Identifier of module.</param>
    /// <param name="licensee">User if license is available, otherwise empty.</param>
    /// <returns>Number of days left, int.MaxValue to indicate unlimited
    /// number of days.</returns>
    public int GetRemainingDays( string moduleID, string licensee = "" )
    {
      if( _OpenLicense() )
      {
        try
        {
          // An empty licensee validates against the machine; a non-empty one validates against
          // that user entry.
          bool dongleCheckDisabled = string.IsNullOrEmpty(licensee);
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).Validate( moduleID,
            licensee, dongleCheckDisabled);
          if( status == LPStatusEXE510.lpLicencePassed ||
            status == LPStatusEXE510.lpLicenceDemoMode )
          {
            // this operation fails if no module module id is given
            int retVal = ((LicProtectorEXE510)_license).RemainingDays( moduleID );
            // RemainingDays reports an unlimited module as -1. It is mapped to int.MaxValue so
            // that -1 can mean "module off" below.
            if (retVal == -1)
              retVal = int.MaxValue;

            return retVal;
          }
          else if( status == LPStatusEXE510.lpModuleIsNo )
          {
            return -1;
          }
          else if( status == LPStatusEXE510.lpLicenceExpired )
          {
            return -2;
          }
          else if( status == LPStatusEXE510.lpDemoLicenceExpired )
          {
            return -3;
          }

          // Any other status sets LastError from LastReturnCode and falls through to int.MinValue.
          _SetError( ((LicProtectorEXE510)_license).LastReturnCode );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return int.MinValue;
    }

    public int GetRemainingDaysEx(string moduleID, out LicenseWrapper.ModuleState state, out string tag, string licensee = "")
    {
      tag = String.Empty;
      state = ModuleState.Error;

      if (_OpenLicense())
      {
        try
        {

          LPStatusEXE510 status = LPStatusEXE510.lpLicenceExpired;

          // GetModuleType reads the LTY token, so this branch depends on the letter mapping in
          // GetModuleType.
          if (GetModuleType(moduleID) == ModuleType.OnOff)
          {
            // For OnOffs, the licensee field must not be specified or will be treated as if it's a counter type.
            status = ((LicProtectorEXE510)_license).ValidateEx(moduleID, String.Empty, false, ref tag);
          }
          else 
          {
            // If the license should work in floating mode the licensee can be used to identify a user
            // instead of the machine's dongle check.
            bool dongleCheckEnabled = string.IsNullOrEmpty(licensee);
            // this operation fails if no module id  is given!
            status = ((LicProtectorEXE510)_license).ValidateEx(moduleID,
              licensee, dongleCheckEnabled, ref tag);
          }

          if (status == LPStatusEXE510.lpLicencePassed ||
            status == LPStatusEXE510.lpLicenceDemoMode)
          {
            if( status == LPStatusEXE510.lpLicencePassed )
            {
              state = ModuleState.On;

              // check, if module freezing was done. If so reset status to off
              if (GetModuleVerification(moduleID) == Verification.Frozen)
                SetModuleVerification(moduleID, Verification.Off);
            }
            else if (status == LPStatusEXE510.lpLicenceDemoMode)
              state = ModuleState.Demo;

               // this operation fails if no module id  is given!
            int retVal = ((LicProtectorEXE510)_license).RemainingDays(moduleID);
            // Same mapping as GetRemainingDays: -1 from the library becomes int.MaxValue. The out
            // state separates On from Demo.
            if (retVal == -1)
              retVal = int.MaxValue;

            return retVal;
          }
          else if (status == LPStatusEXE510.lpModuleIsNo)
          {
            state = ModuleState.Off;
            return -1;
          }
          else if (status == LPStatusEXE510.lpLicenceExpired)
          {
            state = ModuleState.Expired;
            return -2;
          }
          else if (status == LPStatusEXE510.lpDemoLicenceExpired)
          {
            state = ModuleState.Expired;
            return -3;
          }
          

          _SetError(((LicProtectorEXE510)_license).LastReturnCode);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return int.MinValue;
    }

    /// <summary>
    /// Retrieves the next online check for the module.
    /// </summary>
    /// <param name="moduleID">Unique Identifier of module.</param>
    /// <returns>Date, DateTime.MinValue if error.</returns>
    public DateTime GetNextOnlineCheck( string moduleID, string Licensee = "")
    {
      if( _OpenLicense() )
      {
        try
        {
          // The date is read only for an active module; inactive, missing or failing modules all
          // give DateTime.MinValue.
          if( IsModuleActive( moduleID,licensee: Licensee ) == FunctionResults.IsTrue )
          {
            return ((LicProtectorEXE510)_license).GetNextVerificationOfModule( moduleID );
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return DateTime.MinValue;
    }

    /// <summary>
    /// Retrieves the remaining grace days of the current online validation of this module.
    /// This is only valid, if the module is verifiying itself online within X days of offline operation.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <param name="licensee">Name of the licensee to validate.</param>
    /// <returns>Int 0 if error or no grace days remain, -1 if the value is negative, otherwise count of remaining days.</returns>
    public int GetRemainingGraceDays( string moduleID, string licensee = "" )
    {
      int retVal = 0;

      if( _OpenLicense() )
      {
        try
        {
          if( IsModuleActive( moduleID, licensee: licensee ) == FunctionResults.IsTrue )
          {
            double val = ((LicProtectorEXE510)_license).GetRemainingSubGraceDays(moduleID);
            // Negative values collapse to -1, while 0 means either an error or no grace days left.
            if (val < 0.0)
            {
              retVal = -1;
            }
            else
            {
              // Convert.ToInt32 rounds to even: 2.5 gives 2, 3.5 gives 4, 2.6 gives 3.
              retVal = Convert.ToInt32(val);
            }
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }


      return retVal;
    }

    /// <summary>
    /// Retrieves how many licenses are left for the specified module.
    /// </summary>
    /// <param name="moduleId">ModuleID</param>
    /// <returns>Remaining/free licenses for first node found matching criteria.
    /// -2 if error. </returns>
    public int GetRemainingLicenses( string moduleID )
    {
      // -2 is returned only when opening or the call fails; the library value is passed through
      // otherwise.
      int retVal = -2;

      if( _OpenLicense() )
      {
        try
        {
          retVal = ((LicProtectorEXE510)_license).RemainingLicences( moduleID );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }
      
      return retVal;
    }

    /// <summary>
    /// Retrieve serial number of licensee.
    /// </summary>
    /// <returns>Serialno is success, otherwise empty.</returns>
    public string GetSerialNumber( string moduleID )
    {
      return this.GetToken( moduleID, _TokenSNR );
    }

    /// <summary>
    /// Retrieve expiration date.
    /// </summary>
    /// <returns>Date if success, empty otherwise.</returns>
    public string GetExpirationDate( string moduleID )
    {
      return this.GetToken( moduleID, _TokenEXO );
    }

    /// <summary>
    /// Retrieves tag value of module.
    /// </summary>
    /// <param name="moduleID">Module ID</param>
    /// <returns></returns>
    public string GetTag(string moduleID)
    {
      if (_OpenLicense())
      {
        try
        {
          string retVal = ((LicProtectorEXE510)_license).GetTagValue(moduleID);
          return retVal;
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return String.Empty;
    }

    /// <summary>
    /// Retrieves how many licenses are set for the specified module.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>Amount of licenses for first node found matching criteria.
    /// -2 if error. </returns>
    public int GetTotalLicenses( string moduleID )
    {
      int retVal = -2;

      if( _OpenLicense() )
      {
        try
        {
          retVal = ((LicProtectorEXE510)_license).TotalLicences( moduleID );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Retrieves number trial days.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>Number of days.</returns>
    public int GetTrialDays( string moduleID )
    {
      // A failure also yields 0, so it cannot be told apart from zero trial days without checking
      // LastError.
      int trialDays = 0;

      if( _OpenLicense() )
      {
        try
        {
          trialDays = ((LicProtectorEXE510)_license).NoOfDays(moduleID);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return trialDays;
    }

    /// <summary>
    /// Retrieves list of modules from selected license.
    /// </summary>
    /// <returns>List of ModuleID,modulename e.g Hashtable{ {MODULE0001, DEFAULT_MODULE}, {ERR_TRIAGING, Error Triaging}}</returns>
    public Dictionary<string, string> GetModules()
    {
      var retVal = new Dictionary<string, string>();

      if (_OpenLicense())
      {
        // gets <moduleID,modulename> list
        string modules = ((LicProtectorEXE510)_license).GetModuleList(true, false);

        // The list is "ID;Name;ID;Name", so "A;Alpha;B;Beta" becomes {A: Alpha, B: Beta}. A
        // trailing ID with no name is skipped by the Length - 1 bound.
        if (modules == null)
          modules = "";

        string[] data =
          modules.Split(new Char[] { ';' },
                        StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < data.Length - 1; i += 2)
        {
          // Dictionary.Add throws on a repeated ID, and there is no try in this method.
          retVal.Add(data[i], data[i+1]);
        }
      }
      
      return retVal;
    }

    /// <summary>
    /// Retrieves modulname by ID.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>ModuleName, empty if not found.</returns>
    public string GetModuleName( string moduleID )
    {
      var modules = GetModules();
      if( modules.ContainsKey( moduleID ) )
        return modules[moduleID];

      return String.Empty;
    }

    /// <summary>
    /// Checks, if the module is setup and if it is valid with additional information against the specified licensee.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="licensee"></param>
    /// <returns></returns>
    public FunctionResults IsModuleActive( string moduleID, string licensee = "" )
    {
      if( _OpenLicense() )
      {
        try
        {
          // Unlike GetRemainingDays, a licensee made only of whitespace counts as none here.
          bool dongleCheckDisabled = string.IsNullOrWhiteSpace(licensee);

          // Existence is checked first, so an unknown module gives ModuleNotExists without setting
          // LastError.
          if( !((LicProtectorEXE510)_license).ExistsModule(moduleID) )
          {
            return FunctionResults.ModuleNotExists;
          }

          LPStatusEXE510 status = ((LicProtectorEXE510)_license).Validate( moduleID, 
            licensee, dongleCheckDisabled );
          switch( status )
          {
            case LPStatusEXE510.lpLicencePassed:
            case LPStatusEXE510.lpLicenceDemoMode:
              return FunctionResults.IsTrue;

            case LPStatusEXE510.lpModuleIsNo:
              return FunctionResults.IsFalse;

            case LPStatusEXE510.lpLicenceExpired:
              _SetError( status );
              return FunctionResults.LicenseExpired;

            // IsFalse and NoFreeLicense are expected states and leave LastError untouched; the
            // other failures set it.
            case LPStatusEXE510.lpTooManyModuleUser:
              return FunctionResults.NoFreeLicense;

            case LPStatusEXE510.lpDemoLicenceExpired:
              _SetError( status );
              return FunctionResults.DemoLicenseExpired;
  
            default:
              _SetError( status );
              return FunctionResults.ErrorOccured;
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return FunctionResults.ErrorOccured;
    }

    /// <summary>
    /// Checks, if the module is setup as webactivated and if it is active in addition to validate module subscription.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <returns></returns>
    public FunctionResults IsModuleActivated( string moduleID )
    {
      if( _OpenLicense() )
      {
        try
        {
          if( !((LicProtectorEXE510)_license).ExistsModule(moduleID) )
          {
            return FunctionResults.ModuleNotExists;
          }

          // GetWebActivation returns an int that is compared against WebActivation values.
          // Erroneous and any unlisted value give ErrorOccured without a LastError.
          switch( ((LicProtectorEXE510)_license).GetWebActivation( moduleID ) )
          {
            case (int)WebActivation.None:
              return FunctionResults.IsFalse;

            case (int)WebActivation.Required:
              return FunctionResults.NoOnlineConnection;

            case (int)WebActivation.Done:
              return FunctionResults.IsTrue;

            default:
              return FunctionResults.ErrorOccured;
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

     return FunctionResults.ErrorOccured;
    }

    /// <summary>
    /// Checks to see if module is demo or not.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>True if demo version, otherwise false.</returns>
    public bool IsModuleDemoversion( string moduleID )
    {
      if( _OpenLicense() )
      {
        try
        {
          if( !((LicProtectorEXE510)_license).ExistsModule(moduleID) )
          {
            throw new Exception("ModuleNotExists");
          }

          // Convert.ToBoolean accepts "True"/"False" in any case and maps null to false. Other
          // text throws, and the catch below turns that into false.
          return Convert.ToBoolean(((LicProtectorEXE510)_license).GetVal(moduleID, "DMO"));
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Checks to see when the module expires
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>DateTime.MaxValue if module doesn't expire.DateTime.MinValue if error.  if failed, otherwise the DateTime</returns>
    public DateTime ModuleExpiresOn( string moduleID )
    {
      DateTime expiredOn = DateTime.MinValue;
      // The library reports this date, or DateTime.MinValue, when no expiry is set. LastReturnCode
      // then tells an unlimited module (MaxValue) from a failed read (MinValue).
      DateTime unlimited = new DateTime(1899, 12, 30);
      
      if( _OpenLicense() )
      {
        try
        {
           expiredOn = ((LicProtectorEXE510)_license).ExpiredOn(moduleID);
           // unlimited date or value not set (not readed)
           if (expiredOn == unlimited || expiredOn == DateTime.MinValue)
           {
             // check if returncode of license is success
             if ( ((LicProtectorEXE510)_license).LastReturnCode == LPStatusEXE510.lpLicSuccess )
             {
               // yes its a unlimited module so output datetime of max value
               expiredOn = DateTime.MaxValue;
             }
             else
             {
               // an error has occurred .. return DateTime.MinValue
               expiredOn = DateTime.MinValue;
               _SetError(((LicProtectorEXE510)_license).LastReturnCode);
             }
           }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }


      return expiredOn;
    }

    /// <summary>
    /// Checks(and makes a call to ATS server if configured to do so), and validates subscription against set license.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <returns></returns>
    public FunctionResults ValidateModule( string moduleID )
    {
      FunctionResults retVal = FunctionResults.ErrorOccured;
      if( _OpenLicense() )
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).CheckModuleSubscription(
            webService: String.Empty, 
            moduleID: moduleID, 
            sno: _GetSerial(_license,moduleID),
            ForceCheck: false, 
            TestOnly: false, 
            Method: String.Empty, 
            FallbackSubscription: null, 
            cacheWebResult: false );

          switch( status )
          {
            case LPStatusEXE510.lpLicencePassed:
              retVal = FunctionResults.IsTrue;
              break;

            // A web service failure is reported as NoOnlineConnection and, unlike other failures,
            // does not set LastError.
            case LPStatusEXE510.lpWebserviceError:
              retVal = FunctionResults.NoOnlineConnection;
              break;

            default:
               _SetError( status );
               break;
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Activate the module online with specified mail address and key.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="mailAddress"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public FunctionResults ActivateModule( string moduleID, string mailAddress, string key )
    {
      if( _OpenLicense() )
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).WebRegisterExt(
            webService: string.Empty,
            moduleID: moduleID,
            key: key,
            registrant: mailAddress,
            justCheck: false,
            eMail: string.Empty,
            Specialvalue: String.Empty,
            cacheWebResult: false);

          if( status == LPStatusEXE510.lpLicencePassed )
            return FunctionResults.IsTrue;

           _SetError( status );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return FunctionResults.ErrorOccured;
    }

    /// <summary>
    /// Adds a new module to the current license, do not use in production lines.
    /// The module definition will only exist in the scope of the license file, not in the database of LicProtector.NET.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <param name="moduleName">ModuleName</param>
    /// <param name="type">Type of module</param>
    /// <param name="expirable">If module should have a demotime</param>
    /// <param name="tag">Tag Value</param>
    /// <returns>True if successs - false if not.</returns>
    public bool AddModule(string moduleID, string moduleName, ModuleType type, bool expirable = false, string tag = "")
    {
      if (_OpenLicense())
      {
        try
        {
          // Ensure all parameters are initialized.
          DateTime startDate = new DateTime(2000, 1, 1);
          DateTime expirationDate = new DateTime(1899, 12, 31);
          int noOfDays = 0;
          int noOfUsers = 0;
          bool hasParameters = false;
          bool demoEntry = true;
          int functionCount = 0;
          int moduleFreezeCount = 0;
          int syncCount = 2;

          // Controls if function can expire
          int syncState = expirable ? 10 : syncCount;
          
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).AddModule(
            modID: moduleID,
            modName: moduleName,
            moduleType: (int)type,
            count: noOfUsers,
            paramset: hasParameters,
            fromDate: startDate,
            days: noOfDays,
            expires: expirationDate,
            tag: tag,
            demoEntry: demoEntry,
            functionCount: functionCount,
            modReleaseCount: moduleFreezeCount,
            syncState: syncState,
            syncCount: syncCount );

          if ( status == LPStatusEXE510.lpLicencePassed )
          {
             // The module already exists at this point, so a failure here leaves it added with SAC
             // not written.
             status = ((LicProtectorEXE510)_license).SetVal( moduleID, "SAC", syncState.ToString());
             if( status == LPStatusEXE510.lpLicencePassed )
             {
               return true;
             }
          }

          // Receives the status of whichever of the two steps failed.
          _SetError(status);

        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Turn on/off demo version mark. If demoversion is enabled then license check will return demo-mode.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <param name="Value">True to activate, false to deactivate demo mode.</param>
    /// <returns>True if success, false otherwise.</returns>
    public bool SetDemoVersion( string moduleID, bool Value )
    {
      // Convert.ToString(bool) writes "True" or "False", which IsModuleDemoversion reads back with
      // Convert.ToBoolean.
      return SetToken( moduleID, "DMO", Convert.ToString(Value) );
    }

    /// <summary>
    /// Sets up online check for the specified module, it is also possible to select an
    /// fallback subscription which will be used, if it is not possible to validated using online server.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="Identifier">New or existing subscription to configure.</param>
    /// <returns>True if success, false otherwise.</returns>
    public bool SetOnlineCheck( string moduleID, string Identifier )
    {
      if( _OpenLicense() )
      {
        try
        {
          // A blank identifier returns false without any call and without setting LastError.
          if( !String.IsNullOrWhiteSpace( Identifier ) )
          {
            LPStatusEXE510 status = ((LicProtectorEXE510)_license).CheckModuleSubscription(
              webService: String.Empty, moduleID: moduleID, sno: Identifier, 
              ForceCheck: true, TestOnly: false, Method: "Default", 
              FallbackSubscription: String.Empty, cacheWebResult: false );
            if( status == LPStatusEXE510.lpLicencePassed )
              return true;

            _SetError( status );
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Write serial number of licensee.
    /// </summary>
    /// <param name="Value">S/N to write</param>
    /// <returns>True if seccess, false otherwise.</returns>
    public bool SetSerialNumber( string moduleID, string Value )
    {
      return SetToken( moduleID, _TokenSNR, Value );
    }

    /// <summary>
    /// Removes expiration date.
    /// </summary>
    /// <returns>True if success.</returns>
    public bool RemoveExpirationDate( string moduleID )
    {
       // Writes the same date that ModuleExpiresOn reports as unlimited (DateTime.MaxValue).
       return SetToken( moduleID, _TokenEXO, "1899-12-30" );
    }

    /// <summary>
    /// Set the current verification state for this module.
    /// </summary>
    /// <param name="state">State to set.</param>
    /// <returns>True if success, valse otherwise.</returns>
    public bool SetModuleVerification( string moduleID, Verification state )
    {
      // The enum is stored as its number; for example, Frozen is written as "2".
      int i = (int)state;
      return SetToken( moduleID, _TokenMVI, i.ToString() );
    }

    /// <summary>
    /// Retrieves current verification state from module or if the module is not using
    /// verification Unknown is returned. Assuming that OpenLicense() is called first.
    /// </summary>
    /// <returns>Current verification state.</returns>
    public Verification GetModuleVerification( string moduleID )
    {
      string str = GetToken( moduleID, _TokenMVI );
      int tmp = 0;
      // A missing token (null) or non-numeric text gives Unknown. Any integer is cast through,
      // even one outside the enum.
      if( Int32.TryParse( str, out tmp ) )
        return (Verification)tmp;
      return Verification.Unknown;
    }

    /// <summary>
    /// Check what type of module it is. Value must be parsed against any licprotector.ndotet
    /// enum of choice.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>ModuleType</returns>
    public ModuleType GetModuleType( string moduleID )
    {
      string val = GetToken( moduleID, _TokenLTY );
      // A null token falls through to the default case and gives Unknown.
      switch( val )
      {
        case "U":
          return ModuleType.User;

        case "S":
          return ModuleType.Computer;

        case "C":
          return ModuleType.Counter;

        case "Y":
          return ModuleType.OnOff;

        case "I":
          return ModuleType.Item;

        case "R":
          return ModuleType.Concurrent;

        default:
          return ModuleType.Unknown;
      }
    }
    #endregion

    #region private helpers

    private bool SetToken( string moduleID, string Token, string Value )
    {
      if( _OpenLicense() )
      {
        try
        {
          // A blank token returns false without calling SetVal and without setting LastError.
          if( !String.IsNullOrWhiteSpace( Token ) )
          {
            LPStatusEXE510 status = ((LicProtectorEXE510)_license).SetVal(moduleID, Token, Value);
            if( status == LPStatusEXE510.lpLicencePassed )
              return true;

            _SetError( status );
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    #endregion
  }
}
