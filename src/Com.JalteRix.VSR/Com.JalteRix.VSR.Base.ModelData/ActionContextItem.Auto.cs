using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
  // BEGIN CLASS ActionContextAuto
  public class ActionContextAuto : ActionContextItem {
    // BEGIN CONSTRUCTOR CLASS
    public ActionContextAuto () : base () {}
    // END CONSTRUCTOR CLASS

    #region Schema boilerplate
    // Standard creation delegate
    internal static ActionContextAuto CreateEntity () { return new ActionContextAuto(); }

    // Standard schema initialization called from type constructor (i.e., eagerly)
    // by default, but can be initialized lazily if needed
    // BEGIN STANDARD SCHEMA INIT
    static ActionContextAuto () { InitializeSchema (); }
    private static void InitializeSchema (bool partial = true) {
      // Repeated calls keep the existing RawSchema instead of replacing it.
      if (RawSchema == null) {
        RawSchema = new EntitySchema (typeof(ActionContextAuto), CreateEntity, "actioncontextauto", "ActionContextAuto");
      }
      // Finishing runs only for a full request while the schema is still partial, so it happens
      // once, on the first read of Schema, and is where ActionContextItem.Schema gets pulled in.
      if (!partial && RawSchema.Partial) {
        EntitySchema Extended = RawSchema.FinishSchema (ActionContextItem.Schema);
      }
    }
    // END STANDARD SCHEMA INIT

    // This schema object holds only fields specific to
    // ActionContextAuto and does not contain any fields it inherited
    // from its base entity.
    // This allows you to gather only the fields you created for
    // ActionContextAuto instances without including 
    // any other fields from any of the rest
    // of the entity inheritance chain.
    internal static EntitySchema RawSchema { get; private set; }

    // BEGIN STANDARD SCHEMA PROPERTIES
    // Independently initializes the schema as needed and returns it.
    public static EntitySchema Schema {
      // The type constructor builds only the partial schema, so ActionContextItem.Schema is first
      // touched here rather than during type initialization.
      get { InitializeSchema (false); return RawSchema; }
    }

    /// <summary>
    /// Reading this property can finish the schema, so it is hidden from the debugger view.
    /// </summary>
    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema { get { return Schema; } }
    // Support legacy code that may access schema on a reference
    // instead of a type
    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema { get { return Schema; } }
    // END STANDARD SCHEMA PROPERTIES
    #endregion

    #region Field metadata
    public class SchemaProperties : ActionContextItem.SchemaProperties {
      public SchemaProperties () : base () {}
    }
    #endregion
    #region Schema-get-only properties
    #endregion
    #region Active fields
    #endregion
    #region Foreign fields
    #endregion
    #region EntitySet boilerplate
    #endregion
    #region Aggregate properties
    #endregion

    #region Stubbed methods

    #endregion
  }
  // END CLASS ActionContextAuto
}
