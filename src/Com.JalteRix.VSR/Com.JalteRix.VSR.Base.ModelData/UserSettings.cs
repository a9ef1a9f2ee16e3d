/*
 * Holds a single per-user value, the UI language, as a framework entity. The setter skips
 * unchanged values and otherwise writes through SchemaProperties.UILanguage. The schema is created
 * raw in the static constructor and finished on the first Schema read.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData {
  public class UserSettings : BaseEntity {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string UILanguage_PROP;
    public UserSettings() : base() {
      UILanguage_PROP = "";
    }
    /// <summary>
    /// Hides the base CreateEntity with new; it is the factory passed to this type's EntitySchema.
    /// </summary>
    internal static new UserSettings CreateEntity() { return new UserSettings(); }
    public virtual string UILanguage {
      [DebuggerStepThrough]
      get { return UILanguage_PROP; }
      [DebuggerStepThrough]
      set {
        if (UILanguage_PROP == value) return;
        SchemaProperties.UILanguage.SetData(this, value);
      }
    }
    private static void InitializeSchema(bool partial = true) {
      if (RawSchema == null) {
        RawSchema = new EntitySchema(typeof(UserSettings), CreateEntity, "usersettings", "UserSettings");
      }
      // UILanguage is registered, on top of BaseEntity.Schema, only in the full stage and only
      // while the schema still reports Partial; otherwise the method returns here.
      if (partial || !RawSchema.Partial) { return; }
      EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
      SchemaProperties.UILanguage = schema.AddDataProperty(typeof(string), "UILanguage");
    }
    static UserSettings() { InitializeSchema(); }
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
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public new EntitySchema StaticSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    public new class SchemaProperties : BaseEntity.SchemaProperties {
      /// <summary>
      /// Stays null until Schema has been read, and the UILanguage setter depends on it.
      /// </summary>
      public static SchemaDataProperty UILanguage;
    }
  }
}
