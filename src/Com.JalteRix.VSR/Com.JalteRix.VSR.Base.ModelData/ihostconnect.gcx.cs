/*
 * Builds connection addresses from Host, Port, UseSSL and WebInstance: HostPort feeds HostURI,
 * which HostInstanceURI extends.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;


namespace Com.JalteRix.VSR.Base.ModelData
{
partial class IHostConnect
{
//%_BEGIN_IMPORT_ISERVICE_v5%
	public string HostURI
	{
		get { return String.Format("{0}://{1}/", UseSSL ? "https" : "http", HostPort); }
	}
	
	public string HostPort
	{
		// A Port of zero or less is left out: Host " a " with Port 8080 gives "a:8080", with Port
		// 0 gives "a".
		get { string site = Host != null ? Host.Trim() : ""; return (Port > 0) ? string.Format("{0}:{1}", site, Port) : site; }
	}
	
	public string HostInstanceURI
	{
		get 
		{ 
			// Trims whitespace, then slashes, so "/app/" becomes "app/", while an empty instance
			// adds nothing.
			String Inst = WebInstance != null ? WebInstance.Trim().Trim(new char[] { '/', '\\' }) : ""; 
			if (!String.IsNullOrEmpty(Inst))
				Inst += "/";
			return HostURI + Inst; 
		}
	}
//%_END_IMPORT_ISERVICE_v5%
} // partial class IHostConnect
}
