/*
 * Extends ParamValueItemImpl with a variable name and the long ID of a target variable. VarName
 * changes go through SchemaProperties.VarName.SetData after an equality check. MyTargetVariable_ID
 * is virtual and assigns its backing field directly. The schema is built with CreateEntity as
 * factory and, on the first Schema read, is finished on top of ParamValueItemImpl.Schema before
 * both data properties are added.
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

namespace Com.JalteRix.VSR.UI.ClientModel//ParamVariableRef
{
  public class ParamVariableRef : ParamValueItemImpl//ParamVariableRef
  {
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string VarName_PROP;//VarName
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyTargetVariable_ID_PROP;//MyTargetVariable_ID
    #endregion Properties
    #region Constructors
    public ParamVariableRef()//ParamVariableRef
    {
      VarName_PROP = "";
      MyTargetVariable_ID_PROP = 0;
    }
    #endregion Constructors

    #region Public Properties
    public string VarName
    {
      get { return VarName_PROP; }//VarName
      set//VarName
      {
        if (VarName_PROP == value)//VarName
          return;//VarName
        // SchemaProperties.VarName holds null until full schema setup runs, which reading
        // ParamVariableRef.Schema triggers.
        SchemaProperties.VarName.SetData(this, value);//VarName
      }//VarName
    }//VarName

    public virtual long MyTargetVariable_ID
    {
      get { return MyTargetVariable_ID_PROP; }//MyTargetVariable_ID
      set//MyTargetVariable_ID
      {
        // No SetData call here, so this change bypasses the registered MyTargetVariable_ID data
        // property.
        if (MyTargetVariable_ID_PROP == value)//MyTargetVariable_ID
          return;//MyTargetVariable_ID
        MyTargetVariable_ID_PROP = value;//MyTargetVariable_ID
      }//MyTargetVariable_ID
    }//MyTargetVariable_ID
    #endregion Public Properties
    #region Public Methods
    internal static ParamVariableRef CreateEntity() => new ParamVariableRef();
    #endregion Public Methods

    #region Schema
    #region Class SchemaProperties
    public new class SchemaProperties : ParamValueItemImpl.SchemaProperties
    {
      #region Properties
      public static SchemaDataProperty VarName;
      public static SchemaDataProperty MyTargetVariable_ID;
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static ParamVariableRef() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(ParamVariableRef), CreateEntity, "paramvariableref", "ParamVariableRef");
      if (!partial && RawSchema.Partial)
      {
        // The chain in practice: the first read of ParamVariableRef.Schema reads
        // ParamValueItemImpl.Schema, which reads ParamValueItem.Schema, which reads
        // BaseEntity.Schema. Schemas are therefore finished from the base down before VarName is
        // added.
        var schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);

        SchemaProperties.VarName = schema.AddDataProperty(typeof(string), "VarName");
        SchemaProperties.MyTargetVariable_ID = schema.AddDataProperty(typeof(long), "MyTargetVariable_ID");
      }
    }
    new internal static EntitySchema RawSchema { get; private set; } = null;
    public new static EntitySchema Schema
    {
      get
      {
        InitializeSchema(false);//full initialization to verify that it's ready for use
        return RawSchema;
      }
    }//Schema
    /// <summary>
    /// Overrides the base VirtualSchema, so a ParamVariableRef held as a ParamValueItem still
    /// reports this schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema => Schema;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema => Schema;
    #endregion Schema
  }
}
