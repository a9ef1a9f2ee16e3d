/*
 * A string-keyed bag that carries per-call flags (test, interactive, verbose), the request info
 * and the originating action into query execution. Each setter stores its value under a fixed
 * lowercase key and returns the same instance, so calls chain; each getter falls back to false or
 * null when its key was never set.
 */
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Queries
{
  internal class QueryContext : Dictionary<string, object>
  {
    public QueryContext() : base() { }
    public QueryContext(string key, object value) : base() { base[key] = value; }

    /// <summary>
    /// The stored object is cast straight to T, so a value of another type under the same key
    /// throws InvalidCastException instead of returning the default.
    /// </summary>
    T _Get<T>(string key, T defval)
    {
      object val = null;
      if (TryGetValue(key, out val))
        return (T)val;

      return defval;
    }

    public QueryContext SetTest(bool test) { base["test"] = test; return this; }
    public bool GetTest() { return _Get("test", false); }

    public QueryContext SetInteractive(bool interactive) { base["interactive"] = interactive; return this; }
    public bool GetInteractive() { return _Get("interactive", false); }

    public QueryContext SetVerbose(bool verbose) { base["verbose"] = verbose; return this; }
    public bool GetVerbose() { return _Get("verbose", false); }

    public QueryContext SetRequestInfo(RequestInfo reqInfo) { base["requestinfo"] = reqInfo; return this; }
    public RequestInfo GetRequestInfo() { RequestInfo def = null; return _Get<RequestInfo>("requestinfo", def); }

    public QueryContext SetOriginatingAction(ActionContextItem action) { base["originatingaction"] = action; return this; }
    public ActionContextItem GetOriginatingAction() { ActionContextItem def = null; return _Get<ActionContextItem>("originatingaction", def); }
  }
}
