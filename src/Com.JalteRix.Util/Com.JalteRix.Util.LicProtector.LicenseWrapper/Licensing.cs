using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO; // for File()
using LicProtector;
using System.Runtime.InteropServices; // for Marshal
using JalteRix.SharedComponents.Security;

namespace Com.JalteRix.Util.LicProtector.LicenseWrapper
{
  public partial class LicenseWrapper : IDisposable
  {
    #region Public Instance Functions


    #region ACTIVATION / KEYS and SERIAL SETTINGS

    /// <summary>
    /// Activates the module with the specified activation key online.
    /// </summary>
    /// <param name="key">Activation key.</param>
    /// <returns></returns>
    public FunctionResults AddKey(string key)
    {
      if (_OpenLicense())
      {
        try
        {
          // A blank key gives ErrorOccured without calling the library and without setting
          // LastError.
          if (!String.IsNullOrWhiteSpace(key))
          {
            LPStatusEXE510 status = ((LicProtectorEXE510)_license).ApplyActivationKey(key);
            if (status == LPStatusEXE510.lpLicencePassed)
              return FunctionResults.IsTrue;

            // An already used key has its own result and does not set LastError.
            if (status == LPStatusEXE510.lpKeyAlreadyUsed)
              return FunctionResults.KeyAlreadyUsed;

            _SetError(status);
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
    /// Retrieves custom selected serial key
    /// </summary>
    /// <returns></returns>
    public string CreateCustomSerialKey()
    {
      if (_OpenLicense())
      {
        try
        {
          // Each Substring needs enough characters, for example start 3 needs at least 8. A
          // shorter code throws, and the catch returns empty. The result has the form
          // "xxxxx-xxxxx-xxxxx-xxxxx-xxxxx", 29 characters.
          return _license.GetInstCode(LPCopyProtectEXE510.lpCPNetBIOSName).Substring(1,5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPMACAddress).Substring(1,5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPWindowsDomain).Substring(2,5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPVolumeId).Substring(0,5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPNetBIOSName).Substring(3,5);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return String.Empty;
    }

    public string CreateCustomSerialKeyFromHardware()
    {
     
      if (_OpenLicense())
      {
        try
        {
          return _license.GetInstCode(LPCopyProtectEXE510.lpCPVolumeId).Substring(0, 5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPMACAddress).Substring(3, 5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPVolumeId).Substring(3, 5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPMACAddress).Substring(0, 5) + "-" +
          _license.GetInstCode(LPCopyProtectEXE510.lpCPVolumeId).Substring(2, 5);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }
    
      return String.Empty;
    }
    /// <summary>
    /// Checks if the specified activation key is valid.
    /// </summary>
    /// <param name="activationKey">Activation key.</param>
    /// <returns>True if valid, otherwise false.</returns>
    public bool IsKeyValid(string activationKey)
    {
      bool retVal = false;
      // A blank key returns false before any attempt to open the license.
      if (!String.IsNullOrWhiteSpace(activationKey))
      {
        if (_OpenLicense())
        {
          try
          {
            retVal = ((LicProtectorEXE510)_license).IsKeyValid(activationKey);
          }
          catch (Exception e)
          {
            LastError = e.Message;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Checks if the key is a serial number.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool IsSerialNumber(string key)
    {
      bool retVal = false;
      if (!String.IsNullOrWhiteSpace(key))
      {
        if (_OpenLicense())
        {
          try
          {
            retVal = ((LicProtectorEXE510)_license).GetKeyIsSerial(key);
          }
          catch (Exception e)
          {
            LastError = e.Message;
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Retrieves the module the specified key is expected to work with.
    /// </summary>
    /// <param name="key">Activation key.</param>
    /// <returns>ModuleID</returns>
    public string GetModuleID(string key)
    {
      if (_OpenLicense())
      {
        // This method has no try, so exceptions from the library reach the caller instead of
        // LastError.
        if (((LicProtectorEXE510)_license).IsKeyValid(key))
        {
          return ((LicProtectorEXE510)_license).GetKeyModule(key);
        }
      }

      return String.Empty;
    }

    /// <summary>
    /// Retrieves expiry date from key. Can be either configured expiry date,
    /// "unchanged" or "undefined" no key was setup for the key in use.
    /// </summary>
    /// <param name="key">Activation key.</param>
    /// <returns>Expiry date as string, otherwise empty if error.</returns>
    public string GetKeyExpiryDate(string key)
    {
      if (_OpenLicense())
      {
        if (((LicProtectorEXE510)_license).IsKeyValid(key))
        {
          DateTime date = ((LicProtectorEXE510)_license).GetKeyExpiryDate(key);
          // The library uses these two dates as markers, not as real expiry dates, so they are
          // mapped to words before formatting.
          DateTime unchanged = DateTime.ParseExact("1899-12-30", "yyyy-MM-dd", CultureInfo.InvariantCulture);
          DateTime undefined = DateTime.ParseExact("1899-12-29", "yyyy-MM-dd", CultureInfo.InvariantCulture);

          // this means that there is no existing expirydate to modify, e.g. user can make the date forever etc.
          if (date == unchanged)
            return "unchanged";

          // this means that the expiration date is not set per key, but in the license prior to getting the
          // activaiton key.
          if (date == undefined)
            return "undefined";

          return date.ToString("yyyy-MM-dd");
        }
      }

      return String.Empty;
    }

    #endregion

    #region Userlevel
    /// <summary>
    /// Registers a user license to the specified module.
    /// </summary>
    /// <param name="moduleID">ModuleId</param>
    /// <param name="licensee">Licensee</param>
    /// <returns>True on success, otherwise false.</returns>
    public bool RegisterUserLicense( string moduleID, string licensee = "")
    {
      if( _OpenLicense() )
      {
        try
        {
          // Validation is also what registers the user, so passing or demo mode both count as
          // registered.
          bool dongleCheckDisabled = string.IsNullOrEmpty(licensee);
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).Validate( moduleID, 
            licensee, dongleCheckDisabled );
          
          if( status == LPStatusEXE510.lpLicencePassed ||
            status == LPStatusEXE510.lpLicenceDemoMode )
          {
            return true;
          }

          _SetError( status );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Confirms to see if user license exists for specified module.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="licensee"></param>
    /// <returns>True if exists, otherwise false.</returns>
    public bool ExistUserLicense( string moduleID, string licensee )
    {
      if (_OpenLicense())
      {
        try
        {
          return ((LicProtectorEXE510)_license).ExistsEntry(moduleID, licensee);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Activates user license for the specified module.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="licensee"></param>
    /// <returns>True if successfull, otherwise false.</returns>
    public bool ActivateUserLicense( string moduleID, string licensee )
    {
     
      if( _OpenLicense() )
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).ActivateEntry(moduleID, licensee);
          if (status == LPStatusEXE510.lpLicencePassed)
          {
            return true;
          }    
          _SetError( status );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Deactivates user license for the specified module.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <param name="licensee"></param>
    /// <returns>True if successfull, false otherwise.</returns>
    public bool DeactivateUserLicense( string moduleID, string licensee )
    {
      // An empty licensee is rejected before the license is opened. ActivateUserLicense has no
      // such check.
      if (String.IsNullOrEmpty(licensee))
      {
        LastError = "UserName is null or empty.";
        return false;
      }
      
      if( _OpenLicense() )
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).DeactivateEntry(moduleID, licensee);
          if (status == LPStatusEXE510.lpLicencePassed)
          {
            return true;
          }
          _SetError( status );
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Remvoes deactivated user licenses from the specified module.
    /// </summary>
    /// <param name="moduleID"></param>
    /// <returns>True on success, otherwise false.</returns>
    public bool RemoveDeactivatedUserLicenses( string moduleID )
    {
      if (_OpenLicense())
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).RemoveDeactivated( moduleID );
          if (status == LPStatusEXE510.lpLicencePassed)
          {
            return true;
          }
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
		/// Retrieves a list of all activated/deactived userlicenses for the specified module.
		/// </summary>
		/// <param name="moduleID">ModuleID</param>
		/// <returns>List of UserNames or empty if not a user module.</returns>
		public IEnumerable<string> GetActivatedUserLicenses(string moduleID, bool activated = true)
		{
			if (_OpenLicense())
			{
				try
				{

          string result = ((LicProtectorEXE510)_license).GetEntriesOfModule(moduleID, activated, ";");

					// Success is judged by LastReturnCode, because the result string can be null
					// or empty for a module without entries.
					if (((LicProtectorEXE510)_license).LastReturnCode == LPStatusEXE510.lpLicencePassed)
					{

            List<string> retVal = null;

            // A null result on success becomes an empty list. Null is returned only on failure, so
            // callers must treat the two cases differently.
            if (result == null)
            {
              retVal = new List<string>();
            }
            else
            {
              // Splits on the same ";" separator passed to GetEntriesOfModule above.
              retVal = new List<string>(result.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

						return retVal;
					}

					// error occured
					_SetError(((LicProtectorEXE510)_license).LastReturnCode);
				}
				catch (Exception e)
				{
					LastError = e.Message;
				}
			}

			return null;
		}
    #endregion

    #region TRANSACTION

    /// <summary>
    /// Starts "pseudo" transaction by starting a caching of setting/clearing license flags in order
    /// to confirm them later using CommitTrasaction().
    /// </summary>
    /// <returns>True if success, otherwise false.</returns>
    public bool BeginTransaction()
    {
      if (_OpenLicense())
      {
        try
        {
          // A non-passing status gives false without setting LastError; the same holds for commit.
          return ((LicProtectorEXE510)_license).BeginCache() == LPStatusEXE510.lpLicencePassed;
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Commit transaction, only valid if BeginTransaction() was called first.
    /// </summary>
    /// <returns>True if success, otherwise false.</returns>
    public bool CommitTransaction()
    {
      if (_OpenLicense())
      {
        try
        {
          return ((LicProtectorEXE510)_license).EndCache() == LPStatusEXE510.lpLicencePassed;
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    /// <summary>
    /// Cancel transaction, only valid if BeginTransaction() was called first.
    /// </summary>
    /// <returns>True if success, otherwise false.</returns>
    public bool RollbackTransaction()
    {
      if (_OpenLicense())
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).RevertCache();
          if (status == LPStatusEXE510.lpLicencePassed)
          {
            // Reverting alone does not end caching; EndCache is still needed to leave cache mode,
            // and both steps must pass.
            status = ((LicProtectorEXE510)_license).EndCache();
          }

          return status == LPStatusEXE510.lpLicencePassed;
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }

    #endregion

    #region LICPROTECTOR CONFIGURATION

    /// <summary>
    /// Sets data value into license.
    /// </summary>
    /// <param name="Key">Unique ID for the data property.</param>
    /// <param name="Value">Value of the property.</param>
    /// <param name="IsVisible">Show in viewer.</param>
    /// <returns>True if properly set, otherwise false.</returns>
    public bool SetData(string Key, string Value, bool IsVisible)
    {
      if (_OpenLicense())
      {
        try
        {
          // A blank key returns false without calling SetConfig.
          if (!String.IsNullOrWhiteSpace(Key))
          {
            LPStatusEXE510 status = ((LicProtectorEXE510)_license).SetConfig(Key, Value, IsVisible);
            if (status == LPStatusEXE510.lpLicencePassed)
              return true;

            _SetError(status);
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
    /// Get data from license beloning to the specified key.
    /// </summary>
    /// <param name="key">Data key, must be valid to succeed.</param>
    /// <returns>Value of data if found, otherwise empty.</returns>
    public string GetData(string key)
    {
      if (_OpenLicense())
      {
        try
        {
          // ExistsConfig is checked first so that a missing key gives an empty string rather than
          // a library error.
          if (((LicProtectorEXE510)_license).ExistsConfig(key))
          {
            return ((LicProtectorEXE510)_license).GetConfig(key);
          }
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return String.Empty;
    }

    /// <summary>
    /// Check if key exists in license.
    /// </summary>
    /// <param name="key">Data key.</param>
    /// <returns>True if does exist, otherwise false.</returns>
    public bool HasDataKey(string key)
    {
      if (_OpenLicense())
      {
        try
        {
          return ((LicProtectorEXE510)_license).ExistsConfig(key);
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }

      return false;
    }
    #endregion

    #endregion

  }
}
