/*
 * Static helpers that pull single values out of an HttpRequestMessage (query parameters, a header
 * or a cookie), each matched by name and returning null when absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
	public static class HttpRequestMessageExtensions 
	{
		/// <summary>
		/// Keys are grouped case-insensitively and only the first value survives, so "?a=1&amp;A=2"
		/// yields a=1.
		/// </summary>
		public static Dictionary<string, string> GetQueryStrings(HttpRequestMessage request)
		{
			return request.GetQueryNameValuePairs()
				.GroupBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(
					g => g.Key,
					g => g.First().Value,
					StringComparer.OrdinalIgnoreCase);
		}

		public static string GetQueryString(HttpRequestMessage request, string key)
		{
			var queryStrings = request.GetQueryNameValuePairs();
			if (queryStrings == null)
				return null;

			var match = queryStrings.FirstOrDefault(kv => String.Compare(kv.Key, key, true) == 0);
			// No match gives a default pair whose Value is null, so missing and empty values both
			// return null.
			if (string.IsNullOrEmpty(match.Value))
				return null;

			return match.Value;
		}

		public static string GetHeader(HttpRequestMessage request, string key)
		{
			IEnumerable<string> keys = null;
			if (!request.Headers.TryGetValues(key, out keys))
				return null;

			// A repeated header returns only its first value.
			return keys.First();
		}

		public static string GetCookie(HttpRequestMessage request, string cookieName)
		{
			CookieHeaderValue cookie = request.Headers.GetCookies(cookieName).FirstOrDefault();
			if (cookie != null)
				return cookie[cookieName].Value;

			return null;
		}
	}
}
