/*
 * Extends ScriptRef with four runtime fields: a lock flag, an owner, a lock owner and a
 * last-edited time. Each value is kept in a protected backing field. A getter returns that field,
 * and a setter skips equal values and otherwise hands the value to the matching
 * SchemaDataProperty's SetData. The static constructor only creates a partial EntitySchema. The
 * first read of Schema finishes it on top of ScriptRef.Schema and registers the four data
 * properties, which assigns the SchemaProperties fields the setters use.
 */
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;//BaseEntity
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Bool = System.Boolean;
using Byte = System.Byte;
using Int16 = System.Int16;
using Int32 = System.Int32;
using Int64 = System.Int64;
using Decimal = System.Decimal;
using EntityAI = System.String;

namespace Com.JalteRix.VSR.UI.ClientModel//PSScript
{
  public class PSScript : ScriptRef//PSScript
  {
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected Bool RT_Locked_PROP;//RT_Locked
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_Owner_PROP;//RT_Owner
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_LockOwner_PROP;//RT_LockOwner
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected DateTime RT_LastEdited_PROP;//RT_LastEdited
    #endregion Properties
    #region Constructors
    public PSScript()//PSScript
    {
      RT_Locked_PROP = false;
      RT_Owner_PROP = "";
      RT_LockOwner_PROP = "";
      // default(DateTime) is DateTime.MinValue, so a new entity carries that value, not its
      // creation time.
      RT_LastEdited_PROP = default(DateTime);
    }
    #endregion Constructors

    #region Public Properties
    public Bool RT_Locked
    {
      get { return RT_Locked_PROP; }//RT_Locked
      set//RT_Locked
      {
        // An equal value returns before SetData, so assigning the current value does nothing.
        if (RT_Locked_PROP == value)//RT_Locked
          return;//RT_Locked
        // The setter doesn't write RT_Locked_PROP itself; the value goes through
        // SchemaProperties.RT_Locked, which stays null until full schema setup has run.
        SchemaProperties.RT_Locked.SetData(this, value);//RT_Locked
      }//RT_Locked
    }//RT_Locked

    public string RT_Owner
    {
      get { return RT_Owner_PROP; }//RT_Owner
      set//RT_Owner
      {
        if (RT_Owner_PROP == value)//RT_Owner
          return;//RT_Owner
        SchemaProperties.RT_Owner.SetData(this, value);//RT_Owner
      }//RT_Owner
    }//RT_Owner

    public string RT_LockOwner
    {
      get { return RT_LockOwner_PROP; }//RT_LockOwner
      set//RT_LockOwner
      {
        if (RT_LockOwner_PROP == value)//RT_LockOwner
          return;//RT_LockOwner
        SchemaProperties.RT_LockOwner.SetData(this, value);//RT_LockOwner
      }//RT_LockOwner
    }//RT_LockOwner

    public DateTime RT_LastEdited
    {
      get { return RT_LastEdited_PROP; }//RT_LastEdited
      set//RT_LastEdited
      {
        if (RT_LastEdited_PROP == value)//RT_LastEdited
          return;//RT_LastEdited
        SchemaProperties.RT_LastEdited.SetData(this, value);//RT_LastEdited
      }//RT_LastEdited
    }//RT_LastEdited
    #endregion Public Properties
    #region Public Methods
    /// <summary>
    /// Passed to the EntitySchema constructor below as this type's factory.
    /// </summary>
    internal static PSScript CreateEntity() => new PSScript();
    #endregion Public Methods

    #region Schema
    #region Class SchemaProperties
    public new class SchemaProperties : ScriptRef.SchemaProperties
    {
      #region Properties
      public static SchemaDataProperty RT_Locked;
      public static SchemaDataProperty RT_Owner;
      public static SchemaDataProperty RT_LockOwner;
      public static SchemaDataProperty RT_LastEdited;
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static PSScript() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(PSScript), CreateEntity, "psscript", "PSScript");
      // Full setup needs a non-partial request while the schema is still partial. The static
      // constructor's call therefore stops after creating RawSchema, and later Schema reads skip
      // this block once Partial is false.
      if (!partial && RawSchema.Partial)
      {
        // Reading ScriptRef.Schema finishes the base schema first, so its properties exist before
        // these four are added on top.
        var schema = RawSchema.FinishSchema(ScriptRef.Schema);

        SchemaProperties.RT_Locked = schema.AddDataProperty(typeof(Bool), "RT_Locked");
        SchemaProperties.RT_Owner = schema.AddDataProperty(typeof(string), "RT_Owner");
        SchemaProperties.RT_LockOwner = schema.AddDataProperty(typeof(string), "RT_LockOwner");
        SchemaProperties.RT_LastEdited = schema.AddDataProperty(typeof(DateTime), "RT_LastEdited");
      }
    }
    /// <summary>
    /// Hides the base RawSchema so each class in the chain keeps its own schema object.
    /// </summary>
    new internal static EntitySchema RawSchema { get; private set; } = null;
    public new static EntitySchema Schema
    {
      get
      {
        InitializeSchema(false);//full initialization to verify that it's ready for use
        return RawSchema;
      }
    }//Schema
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema => Schema;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema => Schema;
    #endregion Schema
  }
}
