/*
 * Adds no fields or properties to ParamValueItem. It only gives ParamValue and ParamVariableRef,
 * which both derive from it, a schema link of its own in the chain. Like ParamValueItem's schema,
 * this one gets a null factory.
 */
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;//BaseEntity
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Com.JalteRix.VSR.UI.ClientModel//ParamValueItemImpl
{
  public class ParamValueItemImpl : ParamValueItem//ParamValueItemImpl
  {
    #region Properties
    #endregion Properties
    #region Constructors
    public ParamValueItemImpl() { }//ParamValueItemImpl
    #endregion Constructors

    #region Public Properties
    #endregion Public Properties
    #region Public Methods
    #endregion Public Methods

    #region Internal Methods
    #endregion Internal Methods

    #region Schema
    #region Class SchemaProperties
    public new class SchemaProperties : ParamValueItem.SchemaProperties
    {
      #region Properties
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static ParamValueItemImpl() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(ParamValueItemImpl), null, "paramvalueitemimpl", "ParamValueItemImpl");
      // With no properties to add, full setup only finishes the schema against
      // ParamValueItem.Schema.
      if (!partial && RawSchema.Partial)
        RawSchema.FinishSchema(ParamValueItem.Schema);
    }
    /// <summary>
    /// ParamValue and ParamVariableRef pass ParamValueItemImpl.Schema to FinishSchema, and that
    /// read finishes this schema first.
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
