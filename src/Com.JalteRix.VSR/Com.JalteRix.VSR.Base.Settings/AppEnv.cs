/*
 * Turns settings held in an IINI store into typed values, clamped numbers and folder paths, and
 * writes changes back. Getters pass a default, so a missing key yields that default. The private
 * SetOrClear helpers remove a key when the new value is empty or equals that default, so the two
 * sides agree. Folder getters chain: the data folder feeds the app-data base, which feeds the
 * local and roaming folders, which feed engines, logs, repositories, staging and queues. The
 * constructor resolves the script manager folder once, and SetLogLevels pushes logging settings
 * into Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

using Com.JalteRix.Util.INI;


namespace Com.JalteRix.VSR.Base.Settings
{
	/// <summary>
	/// One instance wraps one store. Its static DebugMode and ConfigMode are shared by all
	/// instances and reflect whichever instance was constructed last.
	/// </summary>
	public class AppEnv
	{
		private IINI _INI;

		/// <summary>
		/// Filled once by the constructor and not updated by SetScriptMgrFolder, so a new folder
		/// only shows through GetScriptMgrFolder on instances built afterwards.
		/// </summary>
		private string _CachedScriptMgrFolder;

		public static bool RegTestMode;

		/// <summary>
		/// Archiving is on unless the store holds an explicit false, so SetArchiveVersions(true)
		/// removes the key.
		/// </summary>
		private readonly bool ArchiveVersionsDefault = true;

		public AppEnv(IINI ini)
		{
			// _INI must be set before the folder lookup below, which reads from it.
			_INI = ini;
			_CachedScriptMgrFolder = __GetRegScriptMgrFolder();

			// Overwrites the shared static flags each time an instance is built.
			DebugMode = GetDebugMode();
			ConfigMode = GetConfigMode();
		}

		public IINI INI
		{
			get { return _INI; }
		}

		/// <summary>
		/// Stores a non-empty value, or removes the key when value is null or empty, so a later
		/// GetString falls back to its own default. A null section means the general section.
		/// Returns true whatever the store reports.
		/// </summary>
		public bool SetOrClearRegString(string regkey, string value, string section = null)
		{
			if (section == null) section = AppStrings.INI.General.Section;

			Log.ASR.InfoFormat("New '{0}' registry setting '{1}': {2}", section, regkey, value);
			if (!string.IsNullOrEmpty(value))
				_INI.SetString(section, regkey, value);
			else
				_INI.RemoveValue(section, regkey);

			return true;
		}


		/// <summary>
		/// Writes value only when it differs from defaultvalue and otherwise removes the key, so
		/// the store holds no entry equal to the default. For example, with default true, passing
		/// true deletes the key and passing false stores false.
		/// </summary>
		private void SetOrClearRegBool(string regkey, bool value, bool defaultvalue, string section = null)
		{
			if (section == null) section = AppStrings.INI.General.Section;

			Log.ASR.InfoFormat("New '{0}' registry setting '{1}': {2}", section, regkey, value);
			if (value != defaultvalue)
				_INI.SetBool(section, regkey, value);
			else
				_INI.RemoveValue(section, regkey);
		}


		/// <summary>
		/// Same rule for numbers: SetOrClearRegLong(key, 2, 2) removes the key, while a value of 3
		/// is stored.
		/// </summary>
		private void SetOrClearRegLong(string regkey, long value, long defaultvalue, string section = null)
		{
			if (section == null) section = AppStrings.INI.General.Section;

			Log.ASR.InfoFormat("New '{0}' registry setting '{1}': {2}", section, regkey, value);
			if (value != defaultvalue)
				_INI.SetLong(section, regkey, value);
			else
				_INI.RemoveValue(section, regkey);
		}

		public bool GetTestFlag(string name, bool def = false)
		{
			// Reads from the test section with false as the fallback, so an absent key means the
			// flag is off.
			bool flag = _INI.GetBool(AppStrings.INI.Test.Section, name, false);
			if (flag)
				Log.ASR.InfoFormat("Test mode '{0}' is ON.", name);
			return flag;
		}

		public static bool DebugMode = false;
		public bool GetDebugMode()
		{
			return GetTestFlag(AppStrings.INI.Test.DebugMode);
		}

		public static bool ConfigMode = false;
		public bool GetConfigMode()
		{
			return GetTestFlag(AppStrings.INI.Test.ConfigMode);
		}

		public long GetInitWaitTime()
		{
			// Zero, the fallback, means no wait; any positive value is logged as the test setting
			// being on.
			long initw = _INI.GetLong(AppStrings.INI.Test.Section, AppStrings.INI.Test.InitSplash, 0);
			if (initw > 0)
				Log.ASR.Info("InitSplash Initial wait time test setting ON.");
			return initw;
		}

		public bool GetLicensedUserMode()
		{
			bool forceNormalize = _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.LicUserMode, false);
			if (forceNormalize)
				Log.ASR.Info("Forcing licensed user to normalized case.");
			return forceNormalize;
		}

		/// <summary>
		/// Unlike the SetOrClear helpers, false is written explicitly rather than removing the key.
		/// </summary>
		public bool SetLicensedUserMode(bool forceNormalize)
		{
			// always write
			return _INI.SetBool(AppStrings.INI.General.Section, AppStrings.INI.General.LicUserMode, forceNormalize);
		}

		public int GetMaxOperatorReports()
		{
			return (int)_INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.OpHistoryNum, AppStrings.OpHistoryNumDefault);
		}

		public int GetScriptReloadIntervalMins()
		{
			int def = AppStrings.ScriptReloadIntervalOFF;
			def = AppStrings.ScriptReloadIntervalMins;
			return (int)_INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.ScriptReload, def);
		}

		/// <summary>
		/// Clamps the stored count to the range PSEnginesDefault to PSEnginesMax before narrowing
		/// to byte, so a hand-edited value outside that range is pulled back to the nearest bound.
		/// </summary>
		public byte GetPSEngines()
		{
			long engines = _INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.PSEngines, AppStrings.PSEnginesDefault);

			// just to make sure
			if (engines < AppStrings.PSEnginesDefault)
				engines = AppStrings.PSEnginesDefault;
			if (engines > AppStrings.PSEnginesMax)
				engines = AppStrings.PSEnginesMax;

			return (byte)engines;
		}

		/// <summary>
		/// Applies the same clamp, then stores the value, which removes the key when it equals
		/// PSEnginesDefault. The reread goes through GetPSEngines so the caller sees what a later
		/// read returns.
		/// </summary>
		public byte SetPSEngines(int engines)
		{
			if (engines < AppStrings.PSEnginesDefault)
				engines = AppStrings.PSEnginesDefault;
			if (engines > AppStrings.PSEnginesMax)
				engines = AppStrings.PSEnginesMax;

			SetOrClearRegLong(AppStrings.INI.General.PSEngines, engines, AppStrings.PSEnginesDefault);

			return GetPSEngines(); // returns final setting, caller may show something
		}

		public string GetInternetProxy()
		{
			return _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.InternetProxy, null);
		}

		/// <summary>
		/// Trims quotes, spaces and tabs from both ends, so ' proxy:8080 ' in single quotes becomes
		/// proxy:8080. If nothing remains, the key is removed. newvalue must not be null, since
		/// Trim is called on it.
		/// </summary>
		public string SetInternetProxy(string newvalue)
		{
			char[] quotes = new char[] { '\'', '\"', ' ', '\t' };
			string fixedvalue = newvalue.Trim(quotes);

			SetOrClearRegString(AppStrings.INI.General.InternetProxy, fixedvalue);

			return fixedvalue;
		}
		/// <summary>
		/// Only the server is trimmed and the port is appended after a colon, so server "host" in
		/// double quotes with port 8080 gives host:8080. The result always holds the colon and
		/// port, so this overload never clears the key.
		/// </summary>
		public string SetInternetProxy(string server, ushort port)
		{
			char[] quotes = new char[] { '\'', '\"', ' ', '\t' };
			string fixedserver = server.Trim(quotes);

			string value = string.Format("{0}:{1}", fixedserver, port);

			SetOrClearRegString(AppStrings.INI.General.InternetProxy, value);

			return value;
		}

		public bool GetLicenseProxyUpdated()
		{
			return _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.InternetProxyUpdated, false);
		}

		/// <summary>
		/// The flag is stored as an explicit true and cleared by removing the key, which
		/// GetLicenseProxyUpdated then reads as false.
		/// </summary>
		public bool SetLicenseProxyUpdated()
		{
			return _INI.SetBool(AppStrings.INI.General.Section, AppStrings.INI.General.InternetProxyUpdated, true);
		}

		public void ClearLicenseProxyUpdated()
		{
			_INI.RemoveValue(AppStrings.INI.General.Section, AppStrings.INI.General.InternetProxyUpdated);
		}

		public bool CheckHKLMProxy()
		{
			// Defaults to true, so the check stays on unless the store holds false.
			return _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.HKLMProxy, true);
		}

		public int GetIPPort()
		{
			return (int)_INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.IPPort, AppStrings.DefaultIPPort);
		}

		public bool UseSSL()
		{
			return _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.UseSSL, AppStrings.DefaultSSL);
		}

		public string ServerHost()
		{
			return _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.ServerHost, AppStrings.DefaultServerHost);
		}

		/// <summary>
		/// Falls back in two steps. An empty UIHost setting takes ServerHost(), and an empty result
		/// or a wildcard * or + takes DefaultUIHost. For example, UIHost unset with ServerHost *
		/// gives DefaultUIHost.
		/// </summary>
		public string UIHost()
		{
			string uihost = _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.UIHost, "");
			if (string.IsNullOrEmpty(uihost))
				uihost = ServerHost();
			if (string.IsNullOrEmpty(uihost) || uihost == "*" || uihost == "+")
				uihost = AppStrings.DefaultUIHost;
			return uihost;
		}

		public bool SetIPPort(int value)
		{
			string key = AppStrings.INI.General.IPPort;
			Log.ASR.InfoFormat("Set {0}: {1}", key, value);
			return _INI.SetLong(AppStrings.INI.General.Section, key, value);
		}


		public IEnumerable<string> GetCorsOrigins()
		{
			// An unset key yields an empty string, which is trimmed before StringToColl splits it
			// on commas.
			string value = _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.CorsOrigins, "").Trim();
			return value.StringToColl(',', true);
		}

		public void SetCorsOrigins(IEnumerable<string> origins = null)
		{
			// A null collection becomes an empty string, which SetOrClearRegString turns into
			// removal of the key.
			string value = origins != null ? origins.CollToString(", ", false, ',', '.') : "";
			SetOrClearRegString(AppStrings.INI.General.CorsOrigins, value);
		}

		/// <summary>
		/// Trims, drops one trailing slash or backslash and trims again, then returns an empty
		/// string, as for null, if any whitespace is left inside. For example, ' host:9000/ '
		/// becomes host:9000, host:9000// keeps one slash, and a b gives an empty string.
		/// </summary>
		public string NormalizeCorsOrigin(string origin)
		{
			if (origin == null) return "";

			origin = origin.Trim();
			if (origin.EndsWith(@"/", StringComparison.Ordinal) ||
				origin.EndsWith(@"\", StringComparison.Ordinal))
			{
				origin = origin.Substring(0, origin.Length - 1).Trim();
			}
			if (System.Text.RegularExpressions.Regex.IsMatch(origin, @"\s")) return "";
			return origin;
		}

		public string GetImportModulesRaw()
		{
			return _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.ImportModules, "");
		}

		public IEnumerable<string> GetImportModules()
		{
			return _INI.GetStringCollection(AppStrings.INI.General.Section, AppStrings.INI.General.ImportModules, true);
		}

		/// <summary>
		/// Splits the input on commas and reformats it through the collection overload, so text
		/// stored this way is the joined form that overload produces.
		/// </summary>
		public string SetImportModules(string value)
		{
			var v = value.StringToColl(',', true);
			return SetImportModules(v.ToArray());
		}

		public string SetImportModules(IEnumerable<string> modules)
		{
			// Joins with the same arguments as WouldChangeImportModules, so both produce identical
			// text for the same modules.
			var value = modules.CollToString(", ", true, ',', '.');
			SetImportModulesRaw(value);
			return value;
		}

		public string NormalizeImportModule(string module)
		{
			// change "abc , def.dll," to "abc,def.dll"
			return module.Trim().FixString(',', '.');
		}

		public void SetImportModulesRaw(string value)
		{
			SetOrClearRegString(AppStrings.INI.General.ImportModules, value);
		}

		public bool WouldChangeImportModules(IEnumerable<string> modules)
		{
			// Compares the joined form ordinally with the raw stored text, so the test is
			// case-sensitive and reports a change whenever the stored value was not written in
			// that joined form.
			string newvalue = modules.CollToString(", ", true, ',', '.');
			return !GetImportModulesRaw().Equals(newvalue, StringComparison.Ordinal);
		}

		public bool GetArchiveVersions()
		{
			return _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.ArchiveVersions, ArchiveVersionsDefault);
		}

		public void SetArchiveVersions(bool changed)
		{
			SetOrClearRegBool(AppStrings.INI.General.ArchiveVersions, changed, ArchiveVersionsDefault);
		}

		public long GetISEMode()
		{
			return _INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.ISEMode, AppStrings.INI.General.ISEOFF);
		}

		public bool GetCheckInRequiresComment()
		{
			return _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.ISERequireComment, false);
		}

		public bool GetStartASREnabled()
		{
			return _INI.GetBool(AppStrings.INI.StartASR.Section, AppStrings.INI.StartASR.Enabled, false);
		}

		public long GetStartASRDynTargetMode()
		{
			return _INI.GetLong(AppStrings.INI.StartASR.Section, AppStrings.INI.StartASR.DynTargetMode, AppStrings.INI.StartASR.DynTargetOFF);
		}

		public bool GetStartASRDynTargetForce()
		{
			return _INI.GetBool(AppStrings.INI.StartASR.Section, AppStrings.INI.StartASR.DynTargetForce, false);
		}

		public STSOptions GetSTSOptions()
		{
			// P1LocalOnly comes from the general section while LocalOnly comes from the STS
			// section. AuthMode falls back to AuthModeWIN here, replacing the OFF value the
			// constructor sets, and a LocalPort of 0 keeps STS disabled.
			return new STSOptions()
			{
				P1LocalOnly = _INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.LocalOnly, false),
				_localPort = (int)_INI.GetLong(AppStrings.INI.STS.Section, AppStrings.INI.STS.LocalPort, 0),
				AuthMode = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.AuthMode, AppStrings.RBAC.AuthModeWIN),
				LocalOnly = _INI.GetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.LocalOnly, false),
				AADAudience = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.AADAudience, string.Empty),
				AADTenant = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.AADTenant, string.Empty),
				ADFSAudience = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.ADFSAudience, string.Empty),
				ADFSMetadata = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.ADFSMetadata, string.Empty),
				ADFSIssuer = _INI.GetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.ADFSIssuer, string.Empty),
				BasicLocalAccounts = _INI.GetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.BasicLocalAccounts, false),
				BasicConnectorOnly = _INI.GetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.BasicConnectorOnly, true),
				ForceHttp = _INI.GetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.ForceHttp, false),
				UseRoleClaims = _INI.GetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.UseRoleClaims, false)
			};
		}

		/// <summary>
		/// Resolves a folder setting against basePath, using defaultSetting when the setting is
		/// blank or whitespace. Path.Combine returns a rooted setting unchanged, so absolute
		/// settings ignore basePath. With an empty basePath and an empty default, the result is the
		/// raw setting or an empty string, which callers use as a test of whether the key is set.
		/// </summary>
		private string _GetFolderWithDefault(string INIsetting, string basePath, string defaultSetting)
		{
			string value = _INI.GetString(AppStrings.INI.General.Section, INIsetting, "");
			if (!string.IsNullOrWhiteSpace(value))
				value = Path.Combine(basePath, value);
			else
				value = Path.Combine(basePath, defaultSetting);

			Log.ASR.DebugFormat("{0}: {1}", INIsetting, value);
			return value;
		}

		public string GetProductFolder()
		{
			// Without a Product setting, falls back to the parent of the current working
			// directory.
			string value = _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.Product, "");
			if (string.IsNullOrWhiteSpace(value))
			{
				DirectoryInfo info = new DirectoryInfo(Environment.CurrentDirectory);
				value = info.Parent.FullName;
				Log.ASR.WarnFormat("No Product Folder setting, using current folder parent {0}", value);
			}
			else
			{
				Log.ASR.DebugFormat("Product Folder: {0}", value);
			}

			return value;
		}

		public string GetCodeFolder()
		{
			// Reads the same Product key as GetProductFolder. With it, CodeDir is appended;
			// without it, the current directory itself is used, not its parent.
			string value = _INI.GetString(AppStrings.INI.General.Section, AppStrings.INI.General.Product, "");
			if (string.IsNullOrWhiteSpace(value))
			{
				value = GetDynamicCodeFolder();
				Log.ASR.WarnFormat("Code Folder: No Product Folder setting, using current folder {0}", value);
			}
			else
			{
				value = Path.Combine(value, AppStrings.CodeDir);
				Log.ASR.DebugFormat("Code Folder: {0}", value);
			}

			return value;
		}

		public string GetDynamicCodeFolder()
		{
			DirectoryInfo info = new DirectoryInfo(Environment.CurrentDirectory);
			return info.FullName;
		}

		public string GetDataFolder()
		{
			// Probes with an empty base and default to learn whether Data is set. If it is, the
			// value is resolved again under the product folder, so a relative Data value lands
			// inside it and an absolute one is kept. Otherwise the ProgramData setting, or
			// ProgramDataDir, is resolved under AppStrings.ProgramData.
			string value = _GetFolderWithDefault(AppStrings.INI.General.Data, "", "");
			if (!string.IsNullOrEmpty(value))
			{
				string prodFolder = GetProductFolder();
				return _GetFolderWithDefault(AppStrings.INI.General.Data, prodFolder, "");
			}
			return _GetFolderWithDefault(AppStrings.INI.General.ProgramData, AppStrings.ProgramData, AppStrings.ProgramDataDir);
		}

		public string GetAppDataBaseFolder()
		{
			return _GetFolderWithDefault(AppStrings.INI.General.AppData, GetDataFolder(), AppStrings.AppDataBaseDir);
		}

		public string GetRoamingPassiveFolder()
		{
			return Path.Combine(GetAppDataBaseFolder(), AppStrings.AppDataSettingsDir);
		}

		public string GetRoamingDataFolder()
		{
			// Same probe as GetDataFolder: a RoamingData setting is used as given, otherwise the
			// settings folder under the app-data base.
			string value = _GetFolderWithDefault(AppStrings.INI.General.RoamingData, "", "");
			if (string.IsNullOrEmpty(value))
			{
				value = GetRoamingPassiveFolder();
			}
			return value;
		}

		public string GetLocalDataFolder()
		{
			string baseFolder = GetAppDataBaseFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.LocalData, baseFolder, AppStrings.AppDataLocalDir);
		}

		public string GetLicenseFolder()
		{
			// An empty variant license directory selects the current working directory. Otherwise
			// the License setting, or the variant's directory, is resolved under the app-data
			// base.
			if (string.IsNullOrEmpty(AppStrings.Variant.LicenseDir))
				return GetDynamicCodeFolder(); // VSR OS
			else
			{
				string baseFolder = GetAppDataBaseFolder();
				return _GetFolderWithDefault(AppStrings.INI.General.License, baseFolder, AppStrings.Variant.LicenseDir); // VSR Team service
			}
		}

		public string GetEnginesFolder()
		{
			string baseFolder = GetLocalDataFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.Engines, baseFolder, AppStrings.DefaultEnginesDir);
		}

		public string GetReposFolder()
		{
			string baseFolder = GetRoamingDataFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.Repos, baseFolder, AppStrings.DefaultReposDir);
		}

		public string GetEntityXMLPath()
		{
			string baseFolder = GetReposFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.Config, baseFolder, AppStrings.DefaultConfigFile);
		}

		public string GetEntityXMLSecondaryPath()
		{
			return Path.Combine(Path.GetDirectoryName(GetEntityXMLPath()), AppStrings.SecondaryConfigFile);
		}

		public string GetEntityXMLBackupPath()
		{
			return Path.Combine(Path.GetDirectoryName(GetEntityXMLPath()), AppStrings.ConfigFileBackup);
		}

		public string GetRepoModulesPath()
		{
			return Path.Combine(GetReposFolder(), AppStrings.ModulesDir);
		}

		/// <summary>
		/// local unless a network path is specified in ini file
		/// </summary>
		public bool IsResultFilesLocal()
		{
			// Only the presence of the key is tested, so even a key with an empty value makes
			// result files count as not local.
			return !_INI.ExistKey(AppStrings.INI.General.Section, AppStrings.INI.General.ResultFiles);
		}

		public int GetResultFilesAge()
		{
			return (int)_INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.ResultAge, AppStrings.INI.General.ResultAgeDefault);
		}

		/// <summary>
		/// may be remote or local, separate from SA local database
		/// </summary>
		public string GetResultFilesFolder()
		{
			string baseFolder = GetLocalDataFolder(); // may not exist
			// The key name also serves as the default subfolder name.
			return _GetFolderWithDefault(AppStrings.INI.General.ResultFiles, baseFolder, AppStrings.INI.General.ResultFiles);
		}

		public string GetLocalResultFilesFolder()
		{
			// Ignores the ResultFiles setting and always names the default subfolder of the local
			// data folder.
			return Path.Combine(GetLocalDataFolder(), AppStrings.INI.General.ResultFiles);
		}

		public string GetLocalSettingsFolder()
		{
			string path = Path.Combine(GetLocalDataFolder(), AppStrings.LocalSettingsDir);
			// When the local settings folder is missing, falls back to the folder holding the
			// entity XML, the same folder _GetOldAddonPath returns.
			if (!Directory.Exists(path))
			{
				string old = _GetOldAddonPath();
				Log.ASR.WarnFormat("Expected LocalSettings path '{0}' does not exist - use old: {1}", path, old);
				return old;
			}
			return path;
		}

		public string GetEntityXMLAddonPath()
		{
			string path = Path.Combine(GetLocalSettingsFolder(), AppStrings.ConfigFileAddon);
			// When GetLocalSettingsFolder fell back, path and oldPath name the same file, so an
			// existing file returns here and no move is attempted.
			if (File.Exists(path)) return path;

			// one time move old file
			string oldPath = Path.Combine(_GetOldAddonPath(), AppStrings.ConfigFileAddon);
			if (File.Exists(oldPath))
			{
				// Copy, then delete. If the copy fails, the old file stays in place. If only the
				// delete fails, both files exist and the new one is found on the next call. Errors
				// are logged, not thrown, and the new path is returned either way.
				try
				{
					Log.ASR.WarnFormat("{0} does not exist, try to move old one from '{1}'...", AppStrings.ConfigFileAddon, oldPath);
					File.Copy(oldPath, path);
					File.Delete(oldPath);
				}
				catch (Exception e)
				{
					Log.ASR.WarnFormat(e, "Exception moving old addon file to '{0}'", path);
				}
			}

			// new file doesn't exist, but we return new path anyway, will create file later if needed
			return path;
		}

		public string GetEntityXMLAddonBackupPath()
		{
				return Path.Combine(GetLocalSettingsFolder(), AppStrings.ConfigFileAddonBackup);
		}

		private string _GetOldAddonPath()
		{
			return Path.GetDirectoryName(GetEntityXMLPath());
		}

		/// <summary>
		/// Script folder never explicitly set during install
		/// </summary>
		public string __GetRegScriptMgrFolder()
		{
			// Resolved under the data folder; the constructor caches the result, and
			// GetScriptMgrFolder returns that cached value.
			string baseFolder = GetDataFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.ScriptMgr, baseFolder, AppStrings.DefaultSMgrDir);
		}

		public string GetScriptMgrFolder()
		{
			return _CachedScriptMgrFolder;
		}
		public bool SetScriptMgrFolder(string value)
		{
			// value must be absolute path to directory
			string key = AppStrings.INI.General.ScriptMgr;
			Log.ASR.InfoFormat("Setting {0}: {1}", key, value);
			// Stores the value unchecked, so an empty string is written rather than the key being
			// removed.
			return _INI.SetString(AppStrings.INI.General.Section, key, value);
		}

		/// <summary>
		/// checkout or version archive working folder
		/// </summary>
		public string GetStagingFolder()
		{
			string baseFolder = GetRoamingDataFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.Staging, baseFolder, AppStrings.DefaultStagingDir);
		}

		public string GetCheckoutFolder()
		{
			return Path.Combine(GetStagingFolder(), AppStrings.CheckoutDir);
		}

		public string GetVersionArchiveFolder()
		{
			return Path.Combine(GetStagingFolder(), AppStrings.ArchiveDir);
		}

		/// <summary>
		/// get path for DMQ messages
		/// </summary>
		public string GetQueueFolder(string name)
		{
			// The queue name is appended below the Queues setting, or DefaultQueuesDir, resolved
			// under the roaming data folder, giving each queue its own subfolder.
			string baseFolder = GetRoamingDataFolder();
			return Path.Combine(_GetFolderWithDefault(AppStrings.INI.General.Queues, baseFolder, AppStrings.DefaultQueuesDir), name);
		}

		public string GetLogFolder()
		{
			string baseFolder = GetLocalDataFolder();
			return _GetFolderWithDefault(AppStrings.INI.General.Log, baseFolder, AppStrings.DefaultLogDir);
		}

		public bool IsLogEnabled()
		{
			// Logging counts as enabled when the key is absent.
			return _INI.GetBool(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.Enabled, true);
		}

		public long GetLogType()
		{
			return _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.Logger, 1);
		}

		public long GetKeepLogs()
		{
			// KeepLogs is proper setting
			return _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.KeepLogs, AppStrings.LogFileCountDefault);
		}

		public void SetKeepLogs(long keepLogs)
		{
			Log.ASR.InfoFormat("New Logging registry setting 'KeepLogs': {0}", keepLogs);
			// Negative counts are clamped to 0, and 0 is the default given to SetOrClearRegLong.
			// So -5 becomes 0, the key is removed, and GetKeepLogs then returns
			// LogFileCountDefault.
			if (keepLogs <= 0)
				keepLogs = 0;
			SetOrClearRegLong(AppStrings.INI.Logging.KeepLogs, keepLogs, 0, AppStrings.INI.Logging.Section);
		}

		public void SetLogLevels()
		{
			// A stored level of -1, the fallback, means unset. The global level comes from
			// LogLevel, or becomes Info when unset and logging is enabled, and otherwise stays as
			// it was.
			long level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.LogLevel, -1);
			if (level >= 0)
				Log.SetLogLevel((Log.Level)level);
			else if (IsLogEnabled())
				Log.SetLogLevel(Log.Level.Info);

			// Set after the global step and before the per-logger overrides, so within this method
			// only WebAPILogLevel can change it.
			Log.WebAPI.SetLogLevel(Log.Level.Warn); // default

			// Each override below replaces one logger's level only when its key holds a
			// non-negative number, which is cast straight to Log.Level.
			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.UtilLogLevel, -1);
			if (level >= 0) Log.Util.SetLogLevel((Log.Level)level);

			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.ASRLogLevel, -1);
			if (level >= 0) Log.ASR.SetLogLevel((Log.Level)level);

			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.JobOLogLevel, -1);
			if (level >= 0) Log.JobO.SetLogLevel((Log.Level)level);

			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.WebAPILogLevel, -1);
			if (level >= 0) Log.WebAPI.SetLogLevel((Log.Level)level);

			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.ODataLogLevel, -1);
			if (level >= 0) Log.OData.SetLogLevel((Log.Level)level);

			level = _INI.GetLong(AppStrings.INI.Logging.Section, AppStrings.INI.Logging.FrmWrkLogLevel, -1);
			if (level >= 0) Log.FrmWrk.SetLogLevel((Log.Level)level);
		}
	}
}
