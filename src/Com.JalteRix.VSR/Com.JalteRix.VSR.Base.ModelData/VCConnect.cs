/*
 * Stores connection settings made of a script library folder and a list of import modules, on top
 * of IConnectSettings. Setters skip unchanged values and otherwise route through SchemaProperties.
 * The schema is created raw in the static constructor, and its two properties are registered when
 * Schema is first read while the schema is still partial. RT_DisplayValue shows the folder.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData {
  public class VCConnect : IConnectSettings {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ScriptLibraryFolder_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string LIST_ImportModules_PROP;
    /// <summary>
    /// Empty strings rather than null, so RT_DisplayValue returns "" for a fresh instance.
    /// </summary>
    public VCConnect() : base() {
      ScriptLibraryFolder_PROP = "";
      LIST_ImportModules_PROP = "";
    }
    internal static new VCConnect CreateEntity() { return new VCConnect(); }
    public virtual string ScriptLibraryFolder {
      [DebuggerStepThrough]
      get { return ScriptLibraryFolder_PROP; }
      [DebuggerStepThrough]
      set {
        if (ScriptLibraryFolder_PROP == value) return;
        SchemaProperties.ScriptLibraryFolder.SetData(this, value);
      }
    }
    /// <summary>
    /// Registered in the schema as a single string property, not as a collection.
    /// </summary>
    public virtual string LIST_ImportModules {
      [DebuggerStepThrough]
      get { return LIST_ImportModules_PROP; }
      [DebuggerStepThrough]
      set {
        if (LIST_ImportModules_PROP == value) return;
        SchemaProperties.LIST_ImportModules.SetData(this, value);
      }
    }
    private static void InitializeSchema(bool partial = true) {
      if (RawSchema == null) {
        RawSchema = new EntitySchema(typeof(VCConnect), CreateEntity, "vcconnect", "VCConnect");
      }
      // The partial call from the static constructor and any read after the schema is finished
      // both leave here without adding properties.
      if (partial || !RawSchema.Partial) { return; }
      EntitySchema schema = RawSchema.FinishSchema(IConnectSettings.Schema);
      SchemaProperties.ScriptLibraryFolder = schema.AddDataProperty(typeof(string), "ScriptLibraryFolder");
      SchemaProperties.LIST_ImportModules = schema.AddDataProperty(typeof(string), "LIST_ImportModules");
    }
    static VCConnect() { InitializeSchema(); }
    internal static new EntitySchema RawSchema { get; private set; }
    public static new EntitySchema Schema {
      [DebuggerStepThrough]
      get {
        InitializeSchema(partial: false);
        return RawSchema;
      }
    }
    /// <summary>
    /// Overridden, so a base-typed reference still gets this class's schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public new EntitySchema StaticSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    public new class SchemaProperties : IConnectSettings.SchemaProperties {
      public static SchemaDataProperty ScriptLibraryFolder;
      public static SchemaDataProperty LIST_ImportModules;
    }
    /// <summary>
    /// Replaces the base display value with ScriptLibraryFolder, so an empty folder gives an empty
    /// display value.
    /// </summary>
    public override string RT_DisplayValue {
      [DebuggerStepThrough]
      get { return ScriptLibraryFolder; }
    }
  }
}
