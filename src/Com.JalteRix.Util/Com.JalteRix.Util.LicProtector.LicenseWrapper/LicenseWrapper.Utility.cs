using System;
using LicProtector;
using Microsoft.Win32;

namespace Com.JalteRix.Util.LicProtector.LicenseWrapper
{
  public partial class LicenseWrapper
  {
    #region Text Labels

    /// <summary>
    /// Token for serial number.
    /// </summary>
    private static readonly string _TokenSNR = "SNR";

    /// <summary>
    /// Token for expiration date
    /// </summary>
    private static readonly string _TokenEXO = "EXO";


    /// <summary>
    /// MVI holds the module verification state as the number of a Verification value.
    /// </summary>
    private static readonly string _TokenMVI = "MVI";

    /// <summary>
    /// LTY holds the module type as a single letter, decoded in GetModuleType.
    /// </summary>
    private static readonly string _TokenLTY = "LTY"; 




    #endregion


    #region Utility
    /// <summary>
    /// Displays the license viewer for license modification.
    /// </summary>
    public void ShowLicense()
    {
      // Nothing is returned; a failure is visible only through LastError.
      if( _OpenLicense() )
      {
        try
        {
          ((LicProtectorEXE510)_license).ShowLicViewer();
        }
        catch (Exception e)
        {
          LastError = e.Message;
        }
      }
    }

    /// <summary>
    /// Upload license to license server using 
    /// existing user credentials or the ones
    /// given in the license.
    /// </summary>
    /// <param name="moduleID">ModuleID</param>
    /// <returns>true => Uploading was successful;
    /// otherwise false.</returns>
    public bool UploadLicense(string moduleID, string backupName)
    {
      if (_OpenLicense())
      {
        try
        {
          LPStatusEXE510 status =
          ((LicProtectorEXE510)_license).UploadLic(
             String.Empty, moduleID, this._GetSerial( _license, moduleID ), 
                backupName, String.Empty, true);

          // If upload was successful exit method
          if (status == LPStatusEXE510.lpLicSuccess)
            return true;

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
    /// Calculates the matching string for the active
    /// local computer for certain protect mechanisms.
    /// </summary>
    /// <param name="id">Protect mechanism ID</param>
    public string GetInstCode(byte id)
    {
      string InstCode = null;

      if (_OpenLicense())
      {
        // Convert ID to correspondent enum value
        LPCopyProtectEXE510 protectType = (LPCopyProtectEXE510)Enum.ToObject(typeof(LPCopyProtectEXE510), id);

        // Store value in string
        InstCode = _license.GetInstCode(protectType);

        // Unlike most members, this one reports failure by throwing. It has no catch, so library
        // exceptions also reach the caller.
        if (string.IsNullOrEmpty(InstCode))
        {
          throw new Exception("Operation failed, installation code could not be computed.");
        }

        // The library returns NO_COPYPROTECTION_CODE when copy protection is off. The comparison
        // ignores case.
        if (InstCode.Equals(NO_COPYPROTECTION_CODE, StringComparison.OrdinalIgnoreCase))
        {
          throw new Exception("Copy Protection not activated.");
        }
      }

      return InstCode;
    }

		/// <summary>
		/// Retrieves the computername from which the license was checked.
		/// </summary>
		/// <returns>Computername, empty if failed.</returns>
		public string GetComputerName()
		{
			if (_OpenLicense())
			{
				try
				{

					string computer = ((LicProtectorEXE510)_license).GetLPComputername();
					return computer;
				}
				catch (Exception e)
				{
					LastError = e.Message;
				}
			}

			// Empty means the license could not be opened or the call threw.
			return String.Empty;
		}

    /// <summary>
    /// Configure LicensProtector to use local/internal proxy.
    /// </summary>
    public void UseLocalProxy(bool enabled = true)
    {
      // The proxy members throw when the license cannot be opened, instead of only setting
      // LastError.
      if (_OpenLicense())
      {
        _license.UseLocalProxy = enabled;

      }
      else
      {
        throw new Exception(String.Format("Could not open license file. File: {0}", _path));
      }
    }

    /// <summary>
    /// Configure LicensProtector to use IE proxy.
    /// </summary>
    public void UseLocalIEProxy(bool enabled = true)
    {
      if (_OpenLicense())
      {
        _license.UseLocalIEProxy = enabled;
      }
      else
      {
        throw new Exception(String.Format("Could not open license file. File: {0}", _path));
      }
    }

    /// <summary>
    /// Is local proxy enabled?
    /// </summary>
    /// <returns>True/false.</returns>
    public bool IsLocalProxyUsed()
    {
      if (_OpenLicense())
      {
        return _license.UseLocalProxy;
      }

      throw new Exception(String.Format("Could not open license file. File: {0}", _path));
    }

    /// <summary>
    /// Is local IE proxy enabled?
    /// </summary>
    /// <returns>True/false.</returns>
    public bool IsLocalIEProxyUsed()
    {
      if (_OpenLicense())
      {
        return _license.UseLocalIEProxy;
      }

      throw new Exception(String.Format("Could not open license file. File: {0}", _path));
    }

    /// <summary>
    /// Set IP for local proxy.
    /// </summary>
    /// <param name="ip">IP</param>
    /// <param name="port">Default value:80</param>
    public void SetLocalProxy(string ip, int port = 80)
    {
      if (_OpenLicense())
      {
        // Server and port are assigned separately, so a throw on the port leaves the new server
        // already set.
        _license.LocalProxyServer = ip;
        _license.LocalProxyPort = port;
      }
      else
      {
        throw new Exception(String.Format("Could not open license file. File: {0}", _path));
      }
    }

    /// <summary>
    /// Get proxy url.
    /// </summary>
    /// <returns>Url.</returns>
    public string GetLocalProxy()
    {
      if (_OpenLicense())
      {
        return _license.LocalProxyServer;
      }

      throw new Exception(String.Format("Could not open license file. File: {0}", _path));
    }

    /// <summary>
    /// Get proxy url port.
    /// </summary>
    /// <returns>Url port.</returns>
    public int GetLocalProxyPort()
    {
      if (_OpenLicense())
      {
        return _license.LocalProxyPort;
      }

      throw new Exception(String.Format("Could not open license file. File: {0}", _path));
    }


    /// <summary>
    /// Writes some customer infos from the app to the license.lic file.
    /// </summary>
    /// <param name="Key"></param>
    /// <param name="Firstname"></param>
    /// <param name="Lastname"></param>
    /// <param name="Mailaddress"></param>
    /// <param name="Company"></param>
    /// <param name="Country"></param>
    /// <param name="Language"></param>
    /// <param name="SpecialValue"></param>
    /// <returns></returns>
    public FunctionResults WriteCustomerInfos( string Key, string Firstname, string Lastname, string Mailaddress, string Company, 
                                                              string Country, string Language, string SpecialValue)
    {
      // The short overload sends empty street, ZIP code and city.
      return WriteCustomerInformations (Key, Firstname, Lastname, Mailaddress, Company, string.Empty, 
                                          string.Empty, string.Empty, Country,Language, SpecialValue);
    }


    /// <summary>
    /// Writes custommer infos to the license.lic file.
    /// REALLY suggested it fill these fields.
    /// </summary>
    /// <param name="Key"></param>
    /// <param name="Firstname"></param>
    /// <param name="Lastname"></param>
    /// <param name="Mailaddress"></param>
    /// <param name="Company"></param>
    /// <param name="Street"></param>
    /// <param name="ZIPCode"></param>
    /// <param name="City"></param>
    /// <param name="Country"></param>
    /// <param name="Language"></param>
    /// <param name="SpecialValue"></param>
    /// <returns></returns>
    public FunctionResults WriteCustomerInfos( string Key, string Firstname, string Lastname, string Mailaddress, string Company, 
                                                              string Street, string ZIPCode, string City, string Country,
                                                              string Language, string SpecialValue )
      {
      return WriteCustomerInformations (Key, Firstname, Lastname, Mailaddress, Company, Street, 
                                           ZIPCode, City, Country,Language, SpecialValue);
    }


    private FunctionResults WriteCustomerInformations( string Key, string Firstname, string Lastname, string Mailaddress, string Company, 
                                                       string Street, string ZIPCode, string City, string Country, string Language, string SpecialValue )
    {
      // Only lpLicencePassed gives IsTrue; every other outcome is ErrorOccured, never IsFalse.
      FunctionResults retVal = FunctionResults.ErrorOccured;

      if( _OpenLicense() )
      {
        try
        {
          LPStatusEXE510 status = ((LicProtectorEXE510)_license).SendCustomerinfo(
            webService: String.Empty,
            Key: Key,
            CosName: String.Empty,
            Company: Company,
            Firstname: Firstname,
            Lastname: Lastname,
            Fon: String.Empty,
            FAX: String.Empty,
            ProgName: String.Empty,
            Street: Street,
            POBox: String.Empty,
            ZIPCode: ZIPCode,
            City: City,
            State: String.Empty,
            Country: Country,
            VAT: String.Empty,
            WWW: String.Empty,
            Mailaddress: Mailaddress,
            Language: Language,
            EnvVar: String.Empty,
            Register: false,
            WithActivation: false,
            WithoutUpdate: false,
            WithoutMaintenance: false,
            CopyProtection: String.Empty,
            SpecialValue: SpecialValue,
            Gender: 0 );

          if (status == LPStatusEXE510.lpLicencePassed)
          {
            retVal = FunctionResults.IsTrue;
          }
          else
          {
            _SetError(status);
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
    /// Like the other viewer button setters, a failure only sets LastError.
    /// </summary>
    public void SetActivationKeyButtonOnViewer(bool visible)
    {
      if (_OpenLicense())
      {
        try
        {
          if (visible)
          {
            ((LicProtectorEXE510)_license).SetLicViewerButton(2, 2);
          }
          else
          {
            ((LicProtectorEXE510)_license).SetLicViewerButton(2, 0);
          }
        }
        catch (Exception ex)
        {
          LastError = ex.Message;
        }
      }
    }

    public void SetTransferButtonOnViewer(bool visible)
    {
      if (_OpenLicense())
      {
        try
        {
          if (visible)
          {
            ((LicProtectorEXE510)_license).SetLicViewerButton(6, 2);
          }
          else
          {
            ((LicProtectorEXE510)_license).SetLicViewerButton(6, 0);
          }
        }
        catch (Exception ex)
        {
          LastError = ex.Message;
        }
 

      }
    }

    public void DisableDefaultLicViewerButton()
    {
      if (_OpenLicense())
      {
        try
        {
          ((LicProtectorEXE510)_license).SetLicViewerButton(3, 0);
          ((LicProtectorEXE510)_license).SetLicViewerButton(4, 0);
        }
        catch (Exception ex)
        {
          LastError = ex.Message;
        }
      }
    }

    #endregion
  }
}
