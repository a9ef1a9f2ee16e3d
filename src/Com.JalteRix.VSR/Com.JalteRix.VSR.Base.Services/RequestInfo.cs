/*
 * Plain data carriers for running actions and scripts, plus a small license-feature set.
 * RequestInfo describes where a request comes from, and ActionParams and RunParams each carry one.
 * ScriptValue pairs a parameter with its value and can be sorted by the parameter's Order.
 * LicFeatures keeps a list of LicenseFeature values that converts to and from a comma-joined
 * string.
 */
using System;
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using System.Linq;

namespace Com.JalteRix.VSR.Base.Services
{
  /// <summary>Extended IRunnner parameter data structure.</summary>
  /// <remarks>
  /// Contains all information about request source, i.e. nothing that depends on an RunParams-instance itself.
  /// </remarks>
  public class RequestInfo
  {
    public string Owner = string.Empty;
    public bool IsLocal;
    public string SourceIP = string.Empty;
    public CurrentRoles Roles;
    public ExecutionSource Source;
    public IConnectInstance Conn;
    public string ReqContext = "";

    /// <summary>
    /// Source, Conn and ReqContext keep their field defaults. Roles is null unless passed.
    /// </summary>
    public RequestInfo(string owner, bool isLocal, CurrentRoles roles = null, string sourceIP = "")
    {
      Owner = owner;
      IsLocal = isLocal;
      SourceIP = sourceIP;
      Roles = roles;
    }

    public RequestInfo()
    {
    }
  } // class RequestInfo


  /// <summary>To be used when an action is executed. Contains targets and placeholder values that should not be read from the _params column.</summary>
  public class ActionParams
  {
    public RequestInfo ReqInfo;
    public ActionContext Action;
    public bool Verbose;
    public IEnumerable<TargetItem> TargetsOvr;
    public string[] Values;
    public long[] ScriptParameters;
    public string[] ParamNames;

    /// <summary>
    /// Stores the given references as they are, so the arrays and the target sequence stay shared
    /// with the caller.
    /// </summary>
    public ActionParams(RequestInfo req, ActionContext action, bool _Verbose, IEnumerable<TargetItem> _TargetsOvr, string[] _Values, long[] _ScriptParameters, string[] _ParamNames = null)
    {
      ReqInfo = req;
      Action = action;
      Verbose = _Verbose;
      Values = _Values;
      ScriptParameters = _ScriptParameters;
      ParamNames = _ParamNames;
      TargetsOvr = _TargetsOvr;
    }
    /// <summary>
    /// Gives a non-null RequestInfo and non-null empty arrays, but leaves Action and TargetsOvr
    /// null.
    /// </summary>
    public ActionParams()
    {
      ReqInfo = new RequestInfo();
      Action = null;
      Verbose = false;
      TargetsOvr = null;
      Values = new string[] { };
      ScriptParameters = new long[] { };
      ParamNames = new string[] { };
    }

  } // class ActionParams

  /// <summary>
  /// Internally used to represent a script parameter with value.
  /// </summary>
  public class ScriptValue
  {
    public string Name = string.Empty;
    public ScriptParameter Param;
    public string Value = string.Empty;
    public ParamValueItem ValObj;

    public ScriptValue(string name, ScriptParameter param, string value, ParamValueItem valObj = null)
    {
      Name = name;
      Param = param;
      Value = value;
      ValObj = valObj;
    }

    public ScriptValue() 
    {
    }


    /// <summary>
    /// Comparison delegate that orders by Param.Order ascending and puts entries with no usable
    /// Param last. A null x, or one with a null Param, returns 1 before y is looked at. For
    /// example, Orders 3 and 5 give -2, so x sorts first.
    /// </summary>
    public static int ScriptValueCompare(ScriptValue x, ScriptValue y)
    {
      if (x == null || x.Param == null)
        return 1;
      if (y == null || y.Param == null)
        return -1;
      return x.Param.Order - y.Param.Order;
    }

  } // class ScriptValue  

  /// <summary>To be used when running scripts from the _Run-table (via Scheduler or as a utility.RunScript)</summary>
  public class RunParams
  {
    public RequestInfo ReqInfo = new RequestInfo();
    public ActionContext ActionDummy;
    public IEnumerable<TargetItem> Targets = new List<TargetItem>();
    public UserCredentials User;
    public IDictionary<string, ScriptValue> RawParams = new Dictionary<string, ScriptValue>();
    public bool Verbose;
    public string[] Options = new string[] { };
    public int[] RunFlags = new int[] { };
    public bool UseStage;

    /// <summary>
    /// Takes ReqInfo, Options and RunFlags from the arguments only when they are non-null, and
    /// stores rawParams as given. ActionDummy is a fresh ActionContext filled by
    /// BaseEntity.CopyData. Targets, User and Verbose come from the action, which therefore must
    /// not be null.
    /// </summary>
    public RunParams(RequestInfo req, ActionContext action, IDictionary<string, ScriptValue> rawParams, string[] options, int[] runflags, bool useStage = false)
    {
      if (req != null)
      {
        ReqInfo = req;
      }

      RawParams = rawParams;

      if (options != null)
      {
        Options = options;
      }

      if (runflags != null)
      {
        RunFlags = runflags;
      }

      UseStage =  useStage;

      ActionContext actDummy = new ActionContext();
      BaseEntity.CopyData(actDummy, action);
      ActionDummy = actDummy;
      Targets = action.GetMyTargets();
      User = action.GetMyUserCredential();
      Verbose = action.Verbose;
    }

    /// <summary>
    /// Stores the action dummy, targets and user as given, without copying or reading an action.
    /// </summary>
    public RunParams(RequestInfo req, ActionContext actiondummy, IEnumerable<TargetItem> targets, UserCredentials user, IDictionary<string, ScriptValue> rawParams, bool verbose, string[] options, int[] runflags, bool useStage = false)
    {
      if (req != null)
      {
        ReqInfo = req;
      }

      ActionDummy = actiondummy;
      Targets = targets;
      User = user;
      RawParams = rawParams;
      Verbose = verbose;

      if (options != null)
      {
        Options = options;
      }

      if (runflags != null)
      {
        RunFlags = runflags;
      }

      UseStage = useStage;
    }

    public RunParams()
    {
    }
  }

  public class LicFeatures
  {
    /// <summary>
    /// A null, empty or whitespace-only string yields an empty feature set.
    /// </summary>
    public static LicFeatures Create(String featureString = "")
    {
      LicFeatures lf = new LicFeatures();

      if (!String.IsNullOrWhiteSpace(featureString))
      {
        lf._FromFeatureString(featureString);
      }

      return lf;
    }

    public String AsFeatureString()
    {
      return _ToFeatureString();
    }

    /// <summary>
    /// Add and Remove return this, so calls can be chained. Add skips a feature that is already
    /// present.
    /// </summary>
    public LicFeatures Add(LicenseFeature toAdd)
    {
      if (!this.HasFeature(toAdd))
      {
        this._myFeatures.Add(toAdd);
      }

      return this;
    }

    public LicFeatures Remove(LicenseFeature toRemove)
    {
      if (this.HasFeature(toRemove))
      {
        this._myFeatures.Remove(toRemove);
      }
      return this;
    }

    public bool HasFeature(LicenseFeature feature)
    {
      return _myFeatures.Contains(feature);
    }

    /// <summary>
    /// Names that Enum.TryParse rejects are dropped after a debug assert. Parsed names are added
    /// without the HasFeature check, so a name that appears twice in the string is stored twice.
    /// </summary>
    private void _FromFeatureString(String features)
    {
      foreach (string myFeature in IDList.FromDisplayList(features))
      {
        LicenseFeature lf;//Out param instancing
        if (Enum.TryParse(myFeature, out lf))
        {
          this._myFeatures.Add(lf);
        }
        else 
        {
          Log.ASR.DbgAssertFormat("Invalid LicenseFeature '{0}' in {1}", myFeature, features);
        }
      }
    }

    /// <summary>
    /// Keeps insertion order. For example, adding two features A and B in that order gives "A,B".
    /// </summary>
    private String _ToFeatureString()
    {
      List<String> fNames = new List<String>();
      foreach (LicenseFeature lf in this._myFeatures)
      {
        string featureName = lf.ToString();
        fNames.Add(featureName);
      }
      return string.Join(",", fNames);
    }

    private List<LicenseFeature> _myFeatures = new List<LicenseFeature>();
  }
}
