/*
 * Holds the fields shared by the parameter value entities: a ParamType, a HideOnRun flag, a
 * runtime string and three long IDs. The first three setters skip equal values and route changes
 * through SchemaDataProperty.SetData. The ID setters write their backing fields directly and are
 * virtual. Its schema is created with null where the other classes pass a CreateEntity factory.
 * The first Schema read finishes that schema on top of BaseEntity.Schema and registers all six
 * properties.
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

namespace Com.JalteRix.VSR.UI.ClientModel//ParamValueItem
{
  public class ParamValueItem : BaseEntity
  {
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ParamType ParamType_PROP;//ParamType
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool HideOnRun_PROP;//HideOnRun
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_StringVal_PROP;//RT_StringVal
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyAction_ID_PROP;//MyAction_ID
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyParamProxy_ID_PROP;//MyParamProxy_ID
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long RT_MyScriptParameter_ID_PROP;//RT_MyScriptParameter_ID
    #endregion Properties
    #region Constructors
    public ParamValueItem()//ParamValueItem
    {
      ParamType_PROP = ParamType.ptDefault;
      HideOnRun_PROP = false;
      RT_StringVal_PROP = "";
      MyAction_ID_PROP = 0;
      MyParamProxy_ID_PROP = 0;
      RT_MyScriptParameter_ID_PROP = 0;
    }
    #endregion Constructors

    #region Public Properties
    public ParamType ParamType
    {
      get { return ParamType_PROP; }//ParamType
      set//ParamType
      {
        // The comparison is on the enum value, so only a different ParamType reaches SetData.
        if (ParamType_PROP == value)//ParamType
          return;//ParamType
        SchemaProperties.ParamType.SetData(this, value);//ParamType
      }//ParamType
    }//ParamType

    public Bool HideOnRun
    {
      get { return HideOnRun_PROP; }//HideOnRun
      set//HideOnRun
      {
        if (HideOnRun_PROP == value)//HideOnRun
          return;//HideOnRun
        SchemaProperties.HideOnRun.SetData(this, value);//HideOnRun
      }//HideOnRun
    }//HideOnRun

    public string RT_StringVal
    {
      get { return RT_StringVal_PROP; }//RT_StringVal
      set//RT_StringVal
      {
        if (RT_StringVal_PROP == value)//RT_StringVal
          return;//RT_StringVal
        SchemaProperties.RT_StringVal.SetData(this, value);//RT_StringVal
      }//RT_StringVal
    }//RT_StringVal

    /// <summary>
    /// Unlike the properties above, the ID setters assign the field directly and never call the
    /// matching SetData, even though a data property for each ID is registered below.
    /// </summary>
    public virtual long MyAction_ID
    {
      get { return MyAction_ID_PROP; }//MyAction_ID
      set//MyAction_ID
      {
        if (MyAction_ID_PROP == value)//MyAction_ID
          return;//MyAction_ID
        MyAction_ID_PROP = value;//MyAction_ID
      }//MyAction_ID
    }//MyAction_ID
    public virtual long MyParamProxy_ID
    {
      get { return MyParamProxy_ID_PROP; }//MyParamProxy_ID
      set//MyParamProxy_ID
      {
        if (MyParamProxy_ID_PROP == value)//MyParamProxy_ID
          return;//MyParamProxy_ID
        MyParamProxy_ID_PROP = value;//MyParamProxy_ID
      }//MyParamProxy_ID
    }//MyParamProxy_ID
    /// <summary>
    /// Same direct-assignment pattern as MyAction_ID; being virtual, a subclass can override it.
    /// </summary>
    public virtual long RT_MyScriptParameter_ID
    {
      get { return RT_MyScriptParameter_ID_PROP; }//RT_MyScriptParameter_ID
      set//RT_MyScriptParameter_ID
      {
        if (RT_MyScriptParameter_ID_PROP == value)//RT_MyScriptParameter_ID
          return;//RT_MyScriptParameter_ID
        RT_MyScriptParameter_ID_PROP = value;//RT_MyScriptParameter_ID
      }//RT_MyScriptParameter_ID
    }//RT_MyScriptParameter_ID
    #endregion Public Properties

    #region Schema
    #region Class SchemaProperties
    public new class SchemaProperties : BaseEntity.SchemaProperties
    {
      #region Properties
      public static SchemaDataProperty ParamType;
      public static SchemaDataProperty HideOnRun;
      public static SchemaDataProperty RT_StringVal;
      public static SchemaDataProperty MyAction_ID;
      public static SchemaDataProperty MyParamProxy_ID;
      public static SchemaDataProperty RT_MyScriptParameter_ID;
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static ParamValueItem() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(ParamValueItem), null, "paramvalueitem", "ParamValueItem");
      if (!partial && RawSchema.Partial)
      {
        // BaseEntity.Schema is read first, so the base schema is finished before these six
        // properties are added.
        var schema = RawSchema.FinishSchema(BaseEntity.Schema);

        // The ParamType enum is registered with type Int32, so the schema sees an integer while
        // the property exposes the enum.
        SchemaProperties.ParamType = schema.AddDataProperty(typeof(Int32), "ParamType");
        SchemaProperties.HideOnRun = schema.AddDataProperty(typeof(Bool), "HideOnRun");
        SchemaProperties.RT_StringVal = schema.AddDataProperty(typeof(string), "RT_StringVal");
        SchemaProperties.MyAction_ID = schema.AddDataProperty(typeof(long), "MyAction_ID");
        SchemaProperties.MyParamProxy_ID = schema.AddDataProperty(typeof(long), "MyParamProxy_ID");
        SchemaProperties.RT_MyScriptParameter_ID = schema.AddDataProperty(typeof(long), "RT_MyScriptParameter_ID");
      }
    }
    new internal static EntitySchema RawSchema { get; private set; } = null;
    public new static EntitySchema Schema
    {
      get
      {
        // Every Schema read calls InitializeSchema(false); once Partial is false the call does no
        // further work.
        InitializeSchema(false);//full initialization to verify that it's ready for use
        return RawSchema;
      }
    }//Schema
    /// <summary>
    /// Returns this class's Schema; the subclasses override it so an instance reports the schema of
    /// its own runtime type.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema => Schema;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema => Schema;
    #endregion Schema
  }
}
