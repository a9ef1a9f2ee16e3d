/*
 * Models a web service connection instance with a source IP string and two flags, WildcardMode and
 * UnlimitedMode, on top of IConnectInstance. Setters skip unchanged values and otherwise write
 * through SchemaProperties entries. Those entries are filled only when Schema is first read, after
 * the static constructor has created the raw schema. RT_Source reports the source IP.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData {
  public class WebSvcConnect : IConnectInstance {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string SourceIP_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool WildcardMode_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool UnlimitedMode_PROP;
    /// <summary>
    /// Starts with an empty SourceIP and both flags off.
    /// </summary>
    public WebSvcConnect() : base() {
      SourceIP_PROP = "";
      WildcardMode_PROP = false;
      UnlimitedMode_PROP = false;
    }
    internal static new WebSvcConnect CreateEntity() { return new WebSvcConnect(); }
    /// <summary>
    /// Kept as plain text; nothing in this class checks its format.
    /// </summary>
    public virtual string SourceIP {
      [DebuggerStepThrough]
      get { return SourceIP_PROP; }
      [DebuggerStepThrough]
      set {
        if (SourceIP_PROP == value) return;
        SchemaProperties.SourceIP.SetData(this, value);
      }
    }
    public virtual bool WildcardMode {
      [DebuggerStepThrough]
      get { return WildcardMode_PROP; }
      [DebuggerStepThrough]
      set {
        // Setting a flag to its current value returns here without a SetData call.
        if (WildcardMode_PROP == value) return;
        SchemaProperties.WildcardMode.SetData(this, value);
      }
    }
    public virtual bool UnlimitedMode {
      [DebuggerStepThrough]
      get { return UnlimitedMode_PROP; }
      [DebuggerStepThrough]
      set {
        if (UnlimitedMode_PROP == value) return;
        SchemaProperties.UnlimitedMode.SetData(this, value);
      }
    }
    private static void InitializeSchema(bool partial = true) {
      if (RawSchema == null) {
        RawSchema = new EntitySchema(typeof(WebSvcConnect), CreateEntity, "websvcconnect", "WebSvcConnect");
      }
      if (partial || !RawSchema.Partial) { return; }
      // Finishes on IConnectInstance.Schema before adding the three properties; the early return
      // above keeps this from running twice.
      EntitySchema schema = RawSchema.FinishSchema(IConnectInstance.Schema);
      SchemaProperties.SourceIP = schema.AddDataProperty(typeof(string), "SourceIP");
      SchemaProperties.WildcardMode = schema.AddDataProperty(typeof(bool), "WildcardMode");
      SchemaProperties.UnlimitedMode = schema.AddDataProperty(typeof(bool), "UnlimitedMode");
    }
    static WebSvcConnect() { InitializeSchema(); }
    internal static new EntitySchema RawSchema { get; private set; }
    public static new EntitySchema Schema {
      [DebuggerStepThrough]
      get {
        InitializeSchema(partial: false);
        return RawSchema;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    /// <summary>
    /// Declared with new, not override, so the compile-time type picks which StaticSchema runs,
    /// while VirtualSchema follows the runtime type.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public new EntitySchema StaticSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    /// <summary>
    /// These statics stay null until Schema has been read, and the three setters depend on them.
    /// </summary>
    public new class SchemaProperties : IConnectInstance.SchemaProperties {
      public static SchemaDataProperty SourceIP;
      public static SchemaDataProperty WildcardMode;
      public static SchemaDataProperty UnlimitedMode;
    }
    /// <summary>
    /// Replaces the base source with SourceIP, so it is "" until an IP is set.
    /// </summary>
    public override string RT_Source {
      [DebuggerStepThrough]
      get { return SourceIP; }
    }
  }
}
