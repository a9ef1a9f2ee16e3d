/*
 * Fills public fields describing the current user and machine: the constructor blanks them, then
 * reads machine, login and domain from the environment and splits a dotted login into first and
 * last name.
 */
using System;
using System.Net.NetworkInformation;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
	/// <summary>
	/// User properties for the login agent
	/// </summary>
	/// <remarks>Correct on Windows, more or less dummies for other platforms</remarks>
	public class UserObject
	{
		public string FirstName;
		public string LastName;
		public string Domain;
		public string Machine;
		public string UILanguage;
		public string DisplayName;
		public string LoginName;

		public UserObject()
		{
			_Clear();
			_ReadCurrentUser();
		}

		private void _ReadCurrentUser()
		{
			Machine = Environment.MachineName;
			UILanguage = "EN";
			DisplayName = Com.JalteRix.Util.Util.StrHelper.GetWinLogonName(Environment.UserName, Environment.UserDomainName);;
			int dotIdx;

			try
			{
				// Any exception here falls back to the user's domain name, so Domain is still set.
				Domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			}
			catch (Exception ex)
			{
				Log.Util.Warn(ex, "Exception reading IPGlobalProperties for current user domain");
				Domain = Environment.UserDomainName;
			}

			LoginName = Environment.UserName;
			// Example: "first.mid.last" gives FirstName "first" and LastName "mid.last", then the
			// second dot trims LastName to "last"; no dot or a leading dot leaves both names
			// empty.
			dotIdx = LoginName.IndexOf(".");
			if (dotIdx > 0)
			{
				FirstName = LoginName.Substring(0, dotIdx);
				LastName = LoginName.Substring(dotIdx + 1);

				dotIdx = LastName.IndexOf(".");
				if (dotIdx > 0)
					LastName = LastName.Substring(dotIdx + 1);
			}
		}

		private void _Clear()
		{
			FirstName = string.Empty;
			LastName = string.Empty;
			Domain = string.Empty;
			Machine = string.Empty;
			UILanguage = string.Empty;
			DisplayName = string.Empty;
		}
	}
}
