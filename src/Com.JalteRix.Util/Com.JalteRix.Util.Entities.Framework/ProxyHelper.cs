/*
 * Keeps proxy entities, each identified by an external reference string, in step with the model.
 * ConnectProxy and GrantProxy reuse the first proxy whose ExtRef matches case-insensitively, or
 * create one, and then refresh LastMatched, UnmatchedCount and RT_RefMissing.
 * SetProxiesMatchStatus sets the same fields for every proxy from navigation results, and IsOld
 * reads them back to find stale proxies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.Util.Exceptions;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Query;

namespace Com.JalteRix.Util.Entities.Framework
{
public static class ProxyHelper
{
	public static bool IsUnmatched<ProxyType>(ProxyType proxy, SchemaNavRProperty proxyRef)
		where ProxyType : Proxy
	{
		return proxy.Navigate(proxyRef).Count() == 0;
	}

	static bool IsUnused<ProxyType>(ProxyType proxy)
		where ProxyType : Proxy
	{
		if (proxy.HasAssociatedEntities() == false)
			return true;

		return false;
	}

	public static bool IsOld<ProxyType>(ProxyType proxy, int maxUnmatchedCount, int maxUnmatchedDays)
		where ProxyType : Proxy
	{
		// Both limits are strict: with maxUnmatchedCount 3 and maxUnmatchedDays 7, a count of 4
		// with 7.5 days is old, while a count of exactly 3 is not old, whatever its age.
		TimeSpan unmatchedPeriod = (DateTime.UtcNow - proxy.LastMatched);
		if (proxy.UnmatchedCount > maxUnmatchedCount && unmatchedPeriod.TotalDays > maxUnmatchedDays)
			return true;

		return false;
	}

	public static IEnumerable<ProxyType> GetOldProxies<ProxyType>(EntityContext ctx, int maxUnmatchedCount, int maxUnmatchedDays)
		where ProxyType : Proxy
	{
		return ctx.GetEntities<ProxyType>(false).Where((p) => IsOld(p, maxUnmatchedCount, maxUnmatchedDays));
	}

	static IEnumerable<ProxyType> GetUnusedProxies<ProxyType>(EntityContext ctx)
		where ProxyType : Proxy
	{
		return ctx.GetEntities<ProxyType>(false).Where((p) => IsUnused(p));
	}

	//AS-10863 BEG: Proxy extension
	public static bool ConnectProxy<ProxyType>(EntityContext ctx, BaseEntity entity, string name, string extRef, SchemaNavLProperty proxyRef, bool create = true, bool insertID = false, long initialOwner = 0)
		where ProxyType : Proxy
	{
		bool isNew = false;
		// If several proxies differ only in letter case, the first one returned by the context
		// wins.
		ProxyType proxy = ctx.GetEntities<ProxyType>(false).Where((p) => IsMatching(p, extRef)).FirstOrDefault();
		if (proxy == null)
		{
			if (!create)
				return false;

			isNew = true;
			proxy = ctx.CreatePrivateEntity<ProxyType>();
			proxy.ExtRef = extRef;
			proxy.MyOwner_ID = initialOwner;
			proxy.Publish (null, insertID);
		}
			
		proxy.DisplayName = name;
		proxy.LastMatched = DateTime.UtcNow;
		proxy.UnmatchedCount = 0;
		proxy.RT_RefMissing = false;
		// An owned entity takes the proxy's owner, so an existing proxy keeps its own owner and
		// initialOwner only applies to a newly created one.
		BaseOwnedEntity owned = entity as BaseOwnedEntity;
		if (owned != null)
			owned.MyOwner_ID = proxy.MyOwner_ID;

		//Note: This is the PROVIDING END and connects to proxy, on associated enity, but does not remove old association
		proxyRef.SetNavEntity(entity, proxy);

		// Returns true only when a proxy was created here; false covers both reuse of an existing
		// proxy and the case where none was found and create was false.
		return isNew;
	}

	public static ProxyType GrantProxy<ProxyType>(EntityContext ctx, string name, string extRef, bool insertID = false)
		where ProxyType : Proxy
	{
		ProxyType proxy = ctx.GetEntities<ProxyType>(false).Where((p) => IsMatching(p, extRef)).FirstOrDefault();
		if (proxy == null)
		{
			proxy = ctx.CreatePrivateEntity<ProxyType>();
			proxy.ExtRef = extRef;
			proxy.Publish (null, insertID);
		}

		proxy.DisplayName = name;
		proxy.LastMatched = DateTime.UtcNow;
		proxy.UnmatchedCount = 0;
		proxy.RT_RefMissing = false;

		return proxy;
	}
	//AS-10863 END: Proxy extension

	public static IEnumerable<ProxyType> SetProxiesMatchStatus<ProxyType>(EntityContext ctx, SchemaNavRProperty proxyRef, bool countUnmatched = false)
		where ProxyType : Proxy
	{
		List<ProxyType> missings = new List<ProxyType>();

		string proxyName = string.Empty;
		int unmatchedUnused = 0;

		IList<ProxyType> proxies = ctx.GetEntities<ProxyType>(false).ToList();
		foreach (ProxyType proxy in proxies)
		{
			proxyName = proxy.ClassName;	// for logging

			// Each proxy ends in one of three states: a matched proxy has everything reset, an
			// unmatched proxy that is still used is reported as missing, and an unmatched unused
			// proxy only increments its counter when countUnmatched is set.
			if (IsUnmatched(proxy, proxyRef) == false)
			{
				proxy.LastMatched = DateTime.UtcNow;
				proxy.UnmatchedCount = 0;
				proxy.RT_RefMissing = false;
				continue;
			}

			if (IsUnused(proxy) == false)
			{
				proxy.UnmatchedCount = 0;
				proxy.RT_RefMissing = true;
				missings.Add(proxy);
				continue;
			}

			if(countUnmatched) proxy.UnmatchedCount++;
			proxy.RT_RefMissing = true;
			unmatchedUnused++;
		}


		// Report statistics on unmatched, unused proxies that are ony candidates for deletion
		// but are kept because we dont trust our data model.
		if (unmatchedUnused > 0)
		{
			// Integer division truncates, so 1 of 3 proxies logs 33; Count is non-zero here
			// because at least one proxy was counted.
			int unmatchedUnusedPercentage = (unmatchedUnused * 100) / proxies.Count;
			
			Log.Util.InfoFormat(
				"Temporarily keeping {0} ({1}%) unused unmatched '{2}'-like proxies."
				, unmatchedUnused, unmatchedUnusedPercentage, proxyName);
		}

		return missings;
	}

	public static bool IsMatching(Proxy proxy, string extRef)
	{
		return proxy.ExtRef.Equals(extRef, StringComparison.OrdinalIgnoreCase);
	}
}
}
