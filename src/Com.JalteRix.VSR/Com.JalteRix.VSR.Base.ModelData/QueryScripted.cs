namespace Com.JalteRix.VSR.Base.ModelData
{
	// Automatically generated class, do not edit!

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;


public class QueryScripted : SelectionQuery
{
// ======== Constructors ==============
    public QueryScripted()
    {
        RT_ScriptID_PROP = 0;
        RT_ScriptName_PROP = "";
        RT_IDLIST_ProfileIDs_PROP = "";
        DynamicTarget_PROP = false;
        MyScriptProxy_ID_PROP = 0;
        IDLIST_MyMMCredsInputs_PROP = "";
        IDLIST_MyMMProfileScriptProxies_PROP = "";
    }


// ======== Factory method ==============
    internal static QueryScripted CreateEntity()
        { return new QueryScripted(); }


// ======== Properties ==============
    /// ID of query script, calculated from MyScriptProxy
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Int64 RT_ScriptID_PROP;
    public virtual System.Int64 RT_ScriptID
    {
        get { return this.RT_ScriptID_PROP; }
        set { if (RT_ScriptID_PROP == value) return;
              SchemaProperties.RT_ScriptID.SetData(this, value);}
    }

    /// Local name of query script, calculated from MyScriptProxy
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.String RT_ScriptName_PROP;
    public virtual System.String RT_ScriptName
    {
        get { return this.RT_ScriptName_PROP; }
        set { if (RT_ScriptName_PROP == value) return;
              SchemaProperties.RT_ScriptName.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.String RT_IDLIST_ProfileIDs_PROP;
    public virtual System.String RT_IDLIST_ProfileIDs
    {
        get { return this.RT_IDLIST_ProfileIDs_PROP; }
        set { if (RT_IDLIST_ProfileIDs_PROP == value) return;
              SchemaProperties.RT_IDLIST_ProfileIDs.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean DynamicTarget_PROP;
    public virtual System.Boolean DynamicTarget
    {
        get { return this.DynamicTarget_PROP; }
        set { if (DynamicTarget_PROP == value) return;
              SchemaProperties.DynamicTarget.SetData(this, value);}
    }

    /// query script
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Int64 MyScriptProxy_ID_PROP;
    public virtual ScriptProxy MyScriptProxy
        { get { return GetMyScriptProxy(); }
          set { SetMyScriptProxy(value); } }

    public virtual ScriptProxy GetMyScriptProxy()
    {
        ScriptProxy rawResult = Navigate1<ScriptProxy>(ScriptProxy.Schema,SchemaProperties.MyScriptProxy);
        ScriptProxy result = FilterGetMyScriptProxy(rawResult);
        return result;
    }

    protected virtual ScriptProxy FilterGetMyScriptProxy(ScriptProxy result)
        { return result; }

    public virtual void SetMyScriptProxy(ScriptProxy value)
    {
        MyScriptProxy_ID = value == null ? (System.Int64) 0 : value.ID;
    }

    public virtual System.Int64 MyScriptProxy_ID
    {
        get { return this.MyScriptProxy_ID_PROP; }
        set { if (MyScriptProxy_ID_PROP == value) return;
              SchemaProperties.MyScriptProxy.SetData(this, value);}
    }

    /// query credentials
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.String IDLIST_MyMMCredsInputs_PROP;
    public virtual IEnumerable<UserCredentials> MyMMCredsInputs
        { get { return GetMyMMCredsInputs(); } }

    public virtual IEnumerable<UserCredentials> GetMyMMCredsInputs()
    {
        IEnumerable<UserCredentials> rawResult = NavigateMM<UserCredentials>(SchemaProperties.MyMMCredsInputs);
        IEnumerable<UserCredentials> result = FilterGetMyMMCredsInputs(rawResult);
        return result;
    }

    protected virtual IEnumerable<UserCredentials> FilterGetMyMMCredsInputs(IEnumerable<UserCredentials> result)
        { return result; }

    public virtual void SetMyMMCredsInputs(IEnumerable<UserCredentials> value)
    {
        SchemaProperties.MyMMCredsInputs.SetNavEntities(this, value);
    }

    public virtual System.String IDLIST_MyMMCredsInputs
    {
        get { return this.IDLIST_MyMMCredsInputs_PROP; }
        set { if (IDLIST_MyMMCredsInputs_PROP == value) return;
              SchemaProperties.MyMMCredsInputs.SetData(this, value);}
    }

    /// profile/target script refs
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.String IDLIST_MyMMProfileScriptProxies_PROP;
    public virtual IEnumerable<ScriptProxy> MyMMProfileScriptProxies
        { get { return GetMyMMProfileScriptProxies(); } }

    public virtual IEnumerable<ScriptProxy> GetMyMMProfileScriptProxies()
    {
        IEnumerable<ScriptProxy> rawResult = NavigateMM<ScriptProxy>(SchemaProperties.MyMMProfileScriptProxies);
        IEnumerable<ScriptProxy> result = FilterGetMyMMProfileScriptProxies(rawResult);
        return result;
    }

    protected virtual IEnumerable<ScriptProxy> FilterGetMyMMProfileScriptProxies(IEnumerable<ScriptProxy> result)
        { return result; }

    public virtual void SetMyMMProfileScriptProxies(IEnumerable<ScriptProxy> value)
    {
        SchemaProperties.MyMMProfileScriptProxies.SetNavEntities(this, value);
    }

    public virtual System.String IDLIST_MyMMProfileScriptProxies
    {
        get { return this.IDLIST_MyMMProfileScriptProxies_PROP; }
        set { if (IDLIST_MyMMProfileScriptProxies_PROP == value) return;
              SchemaProperties.MyMMProfileScriptProxies.SetData(this, value);}
    }


// ======== Schema management ==============
    private static void InitializeSchema(bool partial = true)
    {
        if (RawSchema == null)
            RawSchema = new EntitySchema(typeof(QueryScripted), CreateEntity, "queryscripted", "QueryScripted");

        if (partial || !RawSchema.Partial)
            return;

        EntitySchema schema = RawSchema.FinishSchema(SelectionQuery.Schema);
        SchemaProperties.RT_ScriptID = schema.AddDataProperty(typeof(System.Int64), "RT_ScriptID");
        SchemaProperties.RT_ScriptName = schema.AddDataProperty(typeof(System.String), "RT_ScriptName");
        SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(System.Boolean), "RT_RefMissing");
        SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.VIRTUAL);
        SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.RUNTIME);
        SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.COMPUTED);
        SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(System.String), "RT_RefErrorMsg");
        SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.VIRTUAL);
        SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.RUNTIME);
        SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.COMPUTED);
        SchemaProperties.RT_RefLastFound = schema.AddDataProperty(typeof(System.DateTime), "RT_RefLastFound");
        SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.VIRTUAL);
        SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.RUNTIME);
        SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.COMPUTED);
        SchemaProperties.RT_IDLIST_ProfileIDs = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_ProfileIDs");
        SchemaProperties.DynamicTarget = schema.AddDataProperty(typeof(System.Boolean), "DynamicTarget");
        SchemaProperties.MyScriptProxy = schema.AddNavLProperty("MyScriptProxy", ScriptProxy.RawSchema, "MyScriptProxy_ID_PROP");
        SchemaProperties.MyMMCredsInputs = schema.AddNavLMProperty("MyMMCredsInputs", UserCredentials.RawSchema, "IDLIST_MyMMCredsInputs_PROP");
        SchemaProperties.MyMMCredsInputs.SetTag(DYNTAGS.IDLIST, "UserCredentials");
        SchemaProperties.MyMMProfileScriptProxies = schema.AddNavLMProperty("MyMMProfileScriptProxies", ScriptProxy.RawSchema, "IDLIST_MyMMProfileScriptProxies_PROP");
        SchemaProperties.MyMMProfileScriptProxies.SetTag(DYNTAGS.IDLIST, "ScriptProxy");
    }

    static QueryScripted()
    {
        InitializeSchema();
    }

    // ---- Static IEntityFactory pattern ----
    internal static EntitySchema RawSchema { get; private set; }
    public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }

    // ---- IEntityFactory pattern ----
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema { get { return Schema; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema { get { return Schema; } }

    public new class SchemaProperties : SelectionQuery.SchemaProperties
    {
        public static SchemaDataProperty RT_ScriptID;
        public static SchemaDataProperty RT_ScriptName;
        public static SchemaDataProperty RT_RefMissing;
        public static SchemaDataProperty RT_RefErrorMsg;
        public static SchemaDataProperty RT_RefLastFound;
        public static SchemaDataProperty RT_IDLIST_ProfileIDs;
        public static SchemaDataProperty DynamicTarget;
        public static SchemaNavLProperty MyScriptProxy;
        public static SchemaNavLMProperty MyMMCredsInputs;
        public static SchemaNavLMProperty MyMMProfileScriptProxies;
    }


// ======== Special (non-auto generated) code ==============
public virtual bool RT_RefMissing
{
    get {
       ScriptRef qs = GetQueryScript();
       return qs == null || qs.RT_HasError;
    }
    set {
        Log.ASR.DbgAssertFormat("Don't set QueryScripted.RT_RefMissing of {0} - read-only COMPUTED property!", ToStringD());
    }
}

public virtual string RT_RefErrorMsg
{
    get {
        ScriptRef qs = GetQueryScript();
        return qs != null ? (qs.RT_HasError ? qs.RT_ErrorMsg : "") : "";
    }
    set {
        Log.ASR.DbgAssertFormat("Don't set QueryScripted.RT_RefErrorMsg of {0} - read-only COMPUTED property!", ToStringD());
    }
}

public virtual DateTime RT_RefLastFound
{
    get {
        ScriptProxy sp = MyScriptProxy;
        return sp == null ? DateTime.UtcNow : (sp.RT_RefMissing ? sp.LastMatched : DateTime.UtcNow);
    }
    set {
        Log.ASR.DbgAssertFormat("Don't set QueryScripted.RT_RefLastFound of {0} - read-only COMPUTED property!", ToStringD());
    }
}

public override void SetComputedProps()
{
  base.SetComputedProps();
  // set computed props that are entirely about this entity
  ScriptProxy mainScript = null; // backup
  ScriptRef qs = null;
  List<long> profileIDs = new List<long>();
  if (IsZombie())
     Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
   else {
    mainScript = MyScriptProxy;
    qs = mainScript == null ? null : mainScript.MyScript;
    foreach (var ssppxy in MyMMProfileScriptProxies) {
        ScriptRef p = ssppxy.MyScript;
        if (p != null)
            profileIDs.Add(p.ID);
    }
  }
  RT_ScriptID = (qs != null) ? qs.ID : (long)0;
  // set at least "proxy" name if no script loaded
  if (qs != null)
    RT_ScriptName = qs.FQScriptName;
  else if (mainScript != null)
    RT_ScriptName = mainScript.DisplayName;
  else
    RT_ScriptName = "-no proxy-";
  if (qs != null)
  {
    IEnumerable<ScriptParameter> scriptParameters = qs.MyScriptParameters;
    ModelHelper.SetStrCollProp(this, ISelection.SchemaProperties.RT_InputNames,
        scriptParameters.Select(p=>p.DisplayName).ToArray(), ",");
  }
  RT_IDLIST_ProfileIDs = IDList.ToSerializedIDs(profileIDs, false);
}

/// <summary>
/// Get query script (local ref)
/// </summary>
public ScriptRef GetQueryScript()
{
    if (IsZombie())
        Log.ASR.DbgAssertFormat("Zombie {0} in QueryScripted.GetQueryScript", this);
    ScriptProxy sp = this.MyScriptProxy;
    return sp == null ? null : sp.MyScript;
}

/// Find the ScriptRef in the given <c>context</c> via the stored script proxy id.<p>
/// Note: Returns null if not found. This must be a transaction-safe operation,
/// ie, via full navigation
public ScriptRef GetQueryScript(EntityContext ctx)
{
    if (ctx == null || this.MyScriptProxy_ID == 0)
        return null;
    ScriptProxy sp = ctx.GetEntity<ScriptProxy>(this.MyScriptProxy_ID);
    if (sp == null)
        return null;
    ScriptRef scr = sp.MyScript;
    return scr;
}

/// <summary>
/// Set link to Script; if not found, the link is cleared
/// </summary>
public ScriptRef SetQueryScript(EntityContext ctx, long scriptID)
{
    ScriptRef scr = null;
    if (ctx != null)
      scr = ctx.GetEntity<ScriptRef>(scriptID);
    MyScriptProxy_ID = (scr == null) ? (long)0 : scr.MyScriptProxy_ID;    // set ptr, and incidentally "save" operation too if in tx
    return scr;  // this one SHOULD be the mandated one, but ref in proxy may be something else if set by query proxy field!  (bad)
}

public override string RT_DisplayValue { get { return RT_ScriptName_PROP; } }
}
}
