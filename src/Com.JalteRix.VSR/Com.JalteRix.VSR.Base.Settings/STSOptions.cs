/*
 * Holds authentication options filled by AppEnv.GetSTSOptions and derives from them whether the
 * STS pipeline is on, plus a status text. The internal constructor starts AuthMode at OFF, so STS
 * stays disabled until a positive local port and another mode are set.
 */
using System.Collections.Generic;

namespace Com.JalteRix.VSR.Base.Settings
{
	public class STSOptions
	{
		internal string AuthMode;
		internal int _localPort = 0;

		public bool P1LocalOnly;
		public bool UseRoleClaims;
		public bool LocalOnly;

		public string AADAudience;
		public string AADTenant;
		public string ADFSAudience;
		public string ADFSIssuer;
		public string ADFSMetadata;
		public bool BasicLocalAccounts;
		public bool BasicConnectorOnly;
		public bool ForceHttp;


		internal STSOptions()
		{
			AuthMode = AppStrings.RBAC.AuthModeOFF;
		}

		public bool IsAzureADAuth()
		{
			// string.Equals compares ordinally, so mode names must match exactly, including case.
			return AuthMode.Equals(AppStrings.RBAC.AuthModeAAD);
		}

		public bool IsADFSAuth()
		{
			return AuthMode.Equals(AppStrings.RBAC.AuthModeADFS);
		}

		public bool IsWINBasicAuth()
		{
			return AuthMode.Equals(AppStrings.RBAC.AuthModeWINX);
		}


		/// <summary>
		/// AuthMode holds one value, so at most one token type is listed. For example, AAD mode
		/// with tenant T gives Token Authentication (AzureAD T), plus (local) when LocalOnly is
		/// set. Without secondary, only P1LocalOnly matters.
		/// </summary>
		public string AuthMsg(bool secondary = false)
		{
			if (secondary)
			{
				if (!STSEnable)
					return "STS pipeline disabled.";

				string loc = LocalOnly ? " (local)" : "";

				List<string> authenticationTypes = new List<string>();

				if (IsAzureADAuth()) authenticationTypes.Add("AzureAD " + AADTenant);
				if (IsADFSAuth()) authenticationTypes.Add("AD FS " + ADFSAudience);

				if (authenticationTypes.Count > 0) return string.Format("Token Authentication ({0}){1}", string.Join(", ", authenticationTypes), loc);

				if (IsWINBasicAuth()) return "STS WIN Basic Authentication" + loc;

				return "STS WIN Authentication" + loc;
			}

			if (P1LocalOnly) return "WIN Authentication (local)";
			return "WIN Authentication";
		}


		public bool STSEnable
		{
			get
			{
				return _localPort > 0 && !AuthMode.Equals(AppStrings.RBAC.AuthModeOFF);
			}
		}

		public int LocalPort
		{
			get
			{
				return _localPort;
			}
		}
	}
}
