/*
 * Adds one string value, StringVal, to ParamValueItemImpl, starting empty. Its setter skips equal
 * strings and otherwise passes the value to SchemaProperties.StringVal.SetData. That field is
 * assigned when the first Schema read finishes the schema on top of ParamValueItemImpl.Schema.
 */
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;//BaseEntity
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Com.JalteRix.VSR.UI.ClientModel//ParamValue
{
  public class ParamValue : ParamValueItemImpl//ParamValue
  {
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string StringVal_PROP;//StringVal
    #endregion Properties
    #region Constructors
    public ParamValue()//ParamValue
    {
      StringVal_PROP = "";
    }
    #endregion Constructors

    #region Public Properties
    public string StringVal
    {
      get { return StringVal_PROP; }//StringVal
      set//StringVal
      {
        // String == compares contents, so assigning an equal but separate string instance is also
        // skipped.
        if (StringVal_PROP == value)//StringVal
          return;//StringVal
        SchemaProperties.StringVal.SetData(this, value);//StringVal
      }//StringVal
    }//StringVal
    #endregion Public Properties
    #region Public Methods
    internal static ParamValue CreateEntity() => new ParamValue();
    #endregion Public Methods

    #region Schema
    #region Class SchemaProperties
    public new class SchemaProperties : ParamValueItemImpl.SchemaProperties
    {
      #region Properties
      public static SchemaDataProperty StringVal;
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static ParamValue() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(ParamValue), CreateEntity, "paramvalue", "ParamValue");
      if (!partial && RawSchema.Partial)
      {
        // Finishing against ParamValueItemImpl.Schema pulls in the chain up to BaseEntity before
        // StringVal is added.
        var schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);

        SchemaProperties.StringVal = schema.AddDataProperty(typeof(string), "StringVal");
      }
    }
    /// <summary>
    /// Null until the static constructor runs; Schema is the way to get the finished schema.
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
