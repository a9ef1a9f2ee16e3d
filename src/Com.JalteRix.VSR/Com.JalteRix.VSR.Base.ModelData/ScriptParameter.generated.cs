/*
 * Defines ScriptParameter as a BaseEntity whose public properties read protected backing fields
 * and pass changes to static schema property objects. Each setter drops a value equal to the
 * current one and otherwise calls SetData on the matching SchemaProperties entry. Links to
 * ParamProxy and ScriptSpec are stored as long IDs, and the ParamValueItem collection is reached
 * only by navigation. The static constructor creates a bare schema. The full property list is
 * registered the first time Schema is read, and within this file that is the only place the
 * SchemaProperties fields are assigned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Com.JalteRix.Util.Framework;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
  public partial class ScriptParameter : BaseEntity
  {
    /// <summary>
    /// There is one backing field per schema property, hidden from the debugger. They are
    /// protected, so the hand-written partial half and subclasses can write them directly, as
    /// AddASRDisplayFlag does with ASRDisplay_PROP.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ParamType ParamType_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RawType_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool IsArray_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Name_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int Order_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Description_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string GUID_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ValidateSet_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ASRChoiceRef_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ValidatePattern_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ValidatePatternOptions_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ValidateRangeMin_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ValidateRangeMax_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ValidateLengthMin_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ValidateLengthMax_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool IsMandatory_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int ASRDisplay_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string LIST_ParamSetFilter_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string LIST_MandatoryParamSetFilter_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string DefaultValue_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string DefaultValueRawType_PROP;
    /// <summary>
    /// These are the link IDs for the two single-valued navigations, where 0 means no linked
    /// entity, which is what the Set methods store for null. Their names are also passed as strings
    /// to AddNavLProperty, so renaming a field means changing that string too.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyParamProxy_ID_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyScriptSpec_ID_PROP;
    
    /// <summary>
    /// Every backing field is assigned directly rather than through the setters, so construction
    /// never touches SchemaProperties. Strings start empty, not null, and all numeric limits start
    /// at 0, so a new parameter reports no range and no length limit.
    /// </summary>
    public ScriptParameter() : base()
    {
      ParamType_PROP = ParamType.ptDefault;
      RawType_PROP = "";
      IsArray_PROP = false;
      Name_PROP = "";
      Order_PROP = 0;
      Description_PROP = "";
      GUID_PROP = "";
      ValidateSet_PROP = "";
      ASRChoiceRef_PROP = "";
      ValidatePattern_PROP = "";
      ValidatePatternOptions_PROP = 0;
      ValidateRangeMin_PROP = 0;
      ValidateRangeMax_PROP = 0;
      ValidateLengthMin_PROP = 0;
      ValidateLengthMax_PROP = 0;
      IsMandatory_PROP = false;
      ASRDisplay_PROP = 0;
      LIST_ParamSetFilter_PROP = "";
      LIST_MandatoryParamSetFilter_PROP = "";
      DefaultValue_PROP = "";
      DefaultValueRawType_PROP = "";
      MyParamProxy_ID_PROP = 0;
      MyScriptSpec_ID_PROP = 0;
    }
    
    /// <summary>
    /// This factory is handed to the EntitySchema constructor during schema setup so the schema can
    /// create instances.
    /// </summary>
    internal static ScriptParameter CreateEntity() { return new ScriptParameter(); }
    
    //rg: ParamType
    public virtual ParamType ParamType {
      get { return ParamType_PROP; }
      set {
        // An equal value returns here before any SchemaProperties field is used. Any other value
        // goes to SetData, and this file itself never assigns the backing field outside the
        // constructor. String == compares by value, so setting the same text again does nothing.
        if (ParamType_PROP == value) return;
        SchemaProperties.ParamType.SetData(this, value);
      }
    }
    //rg: RawType
    public virtual string RawType {
      get { return RawType_PROP; }
      set {
        if (RawType_PROP == value) return;
        SchemaProperties.RawType.SetData(this, value);
      }
    }
    //rg: IsArray
    public virtual bool IsArray {
      get { return IsArray_PROP; }
      set {
        if (IsArray_PROP == value) return;
        SchemaProperties.IsArray.SetData(this, value);
      }
    }
    //rg: Name
    public virtual string Name {
      get { return Name_PROP; }
      set {
        if (Name_PROP == value) return;
        SchemaProperties.Name.SetData(this, value);
      }
    }
    //rg: Order
    public virtual int Order {
      get { return Order_PROP; }
      set {
        if (Order_PROP == value) return;
        SchemaProperties.Order.SetData(this, value);
      }
    }
    //rg: Description
    public virtual string Description {
      get { return Description_PROP; }
      set {
        if (Description_PROP == value) return;
        SchemaProperties.Description.SetData(this, value);
      }
    }
    //rg: GUID
    public virtual string GUID {
      get { return GUID_PROP; }
      set {
        if (GUID_PROP == value) return;
        SchemaProperties.GUID.SetData(this, value);
      }
    }
    //rg: ValidateSet
    public virtual string ValidateSet {
      get { return ValidateSet_PROP; }
      set {
        if (ValidateSet_PROP == value) return;
        SchemaProperties.ValidateSet.SetData(this, value);
      }
    }
    //rg: ASRChoiceRef
    public virtual string ASRChoiceRef {
      get { return ASRChoiceRef_PROP; }
      set {
        if (ASRChoiceRef_PROP == value) return;
        SchemaProperties.ASRChoiceRef.SetData(this, value);
      }
    }
    //rg: ValidatePattern
    public virtual string ValidatePattern {
      get { return ValidatePattern_PROP; }
      set {
        if (ValidatePattern_PROP == value) return;
        SchemaProperties.ValidatePattern.SetData(this, value);
      }
    }
    //rg: ValidatePatternOptions
    public virtual int ValidatePatternOptions {
      get { return ValidatePatternOptions_PROP; }
      set {
        if (ValidatePatternOptions_PROP == value) return;
        SchemaProperties.ValidatePatternOptions.SetData(this, value);
      }
    }
    //rg: ValidateRangeMin
    public virtual int ValidateRangeMin {
      get { return ValidateRangeMin_PROP; }
      set {
        if (ValidateRangeMin_PROP == value) return;
        SchemaProperties.ValidateRangeMin.SetData(this, value);
      }
    }
    //rg: ValidateRangeMax
    public virtual int ValidateRangeMax {
      get { return ValidateRangeMax_PROP; }
      set {
        if (ValidateRangeMax_PROP == value) return;
        SchemaProperties.ValidateRangeMax.SetData(this, value);
      }
    }
    //rg: ValidateLengthMin
    public virtual int ValidateLengthMin {
      get { return ValidateLengthMin_PROP; }
      set {
        if (ValidateLengthMin_PROP == value) return;
        SchemaProperties.ValidateLengthMin.SetData(this, value);
      }
    }
    //rg: ValidateLengthMax
    public virtual int ValidateLengthMax {
      get { return ValidateLengthMax_PROP; }
      set {
        if (ValidateLengthMax_PROP == value) return;
        SchemaProperties.ValidateLengthMax.SetData(this, value);
      }
    }
    //rg: IsMandatory
    public virtual bool IsMandatory {
      get { return IsMandatory_PROP; }
      set {
        if (IsMandatory_PROP == value) return;
        SchemaProperties.IsMandatory.SetData(this, value);
      }
    }
    //rg: ASRDisplay
    public virtual int ASRDisplay {
      // The value is held as a plain int; the partial half reads and ORs it as a set of
      // ASRDisplayAttributes flags.
      get { return ASRDisplay_PROP; }
      set {
        if (ASRDisplay_PROP == value) return;
        SchemaProperties.ASRDisplay.SetData(this, value);
      }
    }
    //rg: LIST_ParamSetFilter
    public virtual string LIST_ParamSetFilter {
      get { return LIST_ParamSetFilter_PROP; }
      set {
        if (LIST_ParamSetFilter_PROP == value) return;
        SchemaProperties.LIST_ParamSetFilter.SetData(this, value);
      }
    }
    //rg: LIST_MandatoryParamSetFilter
    public virtual string LIST_MandatoryParamSetFilter {
      get { return LIST_MandatoryParamSetFilter_PROP; }
      set {
        if (LIST_MandatoryParamSetFilter_PROP == value) return;
        SchemaProperties.LIST_MandatoryParamSetFilter.SetData(this, value);
      }
    }
    //rg: DefaultValue
    public virtual string DefaultValue {
      get { return DefaultValue_PROP; }
      set {
        if (DefaultValue_PROP == value) return;
        SchemaProperties.DefaultValue.SetData(this, value);
      }
    }
    //rg: DefaultValueRawType
    public virtual string DefaultValueRawType {
      get { return DefaultValueRawType_PROP; }
      set {
        if (DefaultValueRawType_PROP == value) return;
        SchemaProperties.DefaultValueRawType.SetData(this, value);
      }
    }
    //rg: MyParamProxy_ID
    public virtual ParamProxy MyParamProxy {
      // Both accessors route through the virtual Get and Set methods, so overriding those changes
      // the property as well.
      get { return GetMyParamProxy(); }
      set { SetMyParamProxy(value); }
    }
    public virtual ParamProxy GetMyParamProxy()
    {
      // Navigate1 resolves the link described by the MyParamProxy nav property against
      // ParamProxy's schema, and the result then passes through the filter hook.
      ParamProxy _result = Navigate1<ParamProxy>(ParamProxy.Schema, SchemaProperties.MyParamProxy);
      _result = FilterGetMyParamProxy(_result);
      return _result;
    }
    /// <summary>
    /// The filter hook returns its input unchanged here; an override can adjust or replace the
    /// navigated value.
    /// </summary>
    protected virtual ParamProxy FilterGetMyParamProxy(ParamProxy result) { return result; }
    /// <summary>
    /// Only the ID is stored: null becomes 0, anything else becomes its ID. The write goes through
    /// the MyParamProxy_ID setter, so the equality check still applies.
    /// </summary>
    public virtual void SetMyParamProxy(ParamProxy value) { MyParamProxy_ID = value == null ? 0 : value.ID; }
    public virtual long MyParamProxy_ID {
      get { return MyParamProxy_ID_PROP; }
      set {
        // The ID is written by casting the nav property to SchemaDataProperty and calling SetData
        // on it. The cast throws at run time if the property is not of that type.
        if (MyParamProxy_ID_PROP == value) return;
        ((SchemaDataProperty)SchemaProperties.MyParamProxy).SetData(this, value);
      }
    }
    //rg: RT_MyValues
    public virtual IEnumerable<ParamValueItem> RT_MyValues { get { return GetRT_MyValues(); } }
    public virtual IEnumerable<ParamValueItem> GetRT_MyValues()
    {
      // NavigateN yields the ParamValueItem entities linked through RT_MyValues, and the sequence
      // passes through the filter hook before it is returned. There is no setter for this
      // collection.
      IEnumerable<ParamValueItem> _result = NavigateN<ParamValueItem>(ParamValueItem.Schema, SchemaProperties.RT_MyValues);
      _result = FilterGetRT_MyValues(_result);
      return _result;
    }
    protected virtual IEnumerable<ParamValueItem> FilterGetRT_MyValues(IEnumerable<ParamValueItem> result) { return result; }
    /// <summary>
    /// Adds one item through AddToOpposite with the RT_MyValues property, whose opposite end was
    /// registered as RT_MyScriptParameter on ParamValueItem's side.
    /// </summary>
    public void More_RT_MyValues(ParamValueItem toAdd) { AddToOpposite(toAdd, SchemaProperties.RT_MyValues); }
    //rg: MyScriptSpec_ID
    public virtual ScriptSpec MyScriptSpec {
      get { return GetMyScriptSpec(); }
      set { SetMyScriptSpec(value); }
    }
    public virtual ScriptSpec GetMyScriptSpec()
    {
      // Follows the same pattern as MyParamProxy: navigation, then a filter hook, and an ID-only
      // setter that maps null to 0.
      ScriptSpec _result = Navigate1<ScriptSpec>(ScriptSpec.Schema, SchemaProperties.MyScriptSpec);
      _result = FilterGetMyScriptSpec(_result);
      return _result;
    }
    protected virtual ScriptSpec FilterGetMyScriptSpec(ScriptSpec result) { return result; }
    public virtual void SetMyScriptSpec(ScriptSpec value) { MyScriptSpec_ID = value == null ? 0 : value.ID; }
    public virtual long MyScriptSpec_ID {
      get { return MyScriptSpec_ID_PROP; }
      set {
        if (MyScriptSpec_ID_PROP == value) return;
        ((SchemaDataProperty)SchemaProperties.MyScriptSpec).SetData(this, value);
      }
    }
    #region Schema

    /// <summary>
    /// Setup happens in two stages. With partial true, only the bare EntitySchema is created. With
    /// partial false and a schema still marked Partial, the schema is finished against
    /// BaseEntity.Schema and every property is registered on it.
    /// </summary>
    private static void InitializeSchema(bool partial = true)
    {
      // The null check makes creation happen at most once, and the factory and both names are
      // passed to EntitySchema as given.
      if (RawSchema == null) { RawSchema = new EntitySchema(typeof(ScriptParameter), CreateEntity, "scriptparameter", "ScriptParameter"); }
      if (!partial && RawSchema.Partial)
      {
        // FinishSchema, given the base type's schema, returns the schema object that all
        // properties below are added to.
        EntitySchema _schema = RawSchema.FinishSchema(BaseEntity.Schema);

        // ParamType is registered with typeof(int) while the C# property is the ParamType enum.
        // Likewise, ASRDisplay is registered as int even though the partial half treats it as
        // flags.
        SchemaProperties.ParamType = _schema.AddDataProperty(typeof (int), "ParamType");
        SchemaProperties.RawType = _schema.AddDataProperty(typeof (string), "RawType");
        SchemaProperties.IsArray = _schema.AddDataProperty(typeof (bool), "IsArray");
        SchemaProperties.Name = _schema.AddDataProperty(typeof (string), "Name");
        SchemaProperties.Order = _schema.AddDataProperty(typeof (int), "Order");
        SchemaProperties.Description = _schema.AddDataProperty(typeof (string), "Description");
        SchemaProperties.GUID = _schema.AddDataProperty(typeof (string), "GUID");
        SchemaProperties.ValidateSet = _schema.AddDataProperty(typeof (string), "ValidateSet");
        SchemaProperties.ASRChoiceRef = _schema.AddDataProperty(typeof (string), "ASRChoiceRef");
        SchemaProperties.ValidatePattern = _schema.AddDataProperty(typeof (string), "ValidatePattern");
        SchemaProperties.ValidatePatternOptions = _schema.AddDataProperty(typeof (int), "ValidatePatternOptions");
        SchemaProperties.ValidateRangeMin = _schema.AddDataProperty(typeof (int), "ValidateRangeMin");
        SchemaProperties.ValidateRangeMax = _schema.AddDataProperty(typeof (int), "ValidateRangeMax");
        SchemaProperties.ValidateLengthMin = _schema.AddDataProperty(typeof (int), "ValidateLengthMin");
        SchemaProperties.ValidateLengthMax = _schema.AddDataProperty(typeof (int), "ValidateLengthMax");
        SchemaProperties.IsMandatory = _schema.AddDataProperty(typeof (bool), "IsMandatory");
        SchemaProperties.ASRDisplay = _schema.AddDataProperty(typeof (int), "ASRDisplay");
        SchemaProperties.LIST_ParamSetFilter = _schema.AddDataProperty(typeof (string), "LIST_ParamSetFilter");
        SchemaProperties.LIST_MandatoryParamSetFilter = _schema.AddDataProperty(typeof (string), "LIST_MandatoryParamSetFilter");
        SchemaProperties.DefaultValue = _schema.AddDataProperty(typeof (string), "DefaultValue");
        SchemaProperties.DefaultValueRawType = _schema.AddDataProperty(typeof (string), "DefaultValueRawType");
        // Single-link nav properties name their backing ID field as a string. The linked types are
        // referenced through RawSchema rather than Schema, so finishing this schema does not call
        // their Schema getters.
        SchemaProperties.MyParamProxy = _schema.AddNavLProperty("MyParamProxy", ParamProxy.RawSchema, "MyParamProxy_ID_PROP");
        // The collection property names its opposite property on ParamValueItem instead of a local
        // ID field.
        SchemaProperties.RT_MyValues = _schema.AddNavRProperty("RT_MyValues", ParamValueItem.RawSchema, "RT_MyScriptParameter");
        SchemaProperties.MyScriptSpec = _schema.AddNavLProperty("MyScriptSpec", ScriptSpec.RawSchema, "MyScriptSpec_ID_PROP");
      }
    }
    /// <summary>
    /// The static constructor runs only the partial stage, so the bare schema exists before any
    /// instance is built or Schema is read.
    /// </summary>
    static ScriptParameter() { InitializeSchema(); }
    internal new static EntitySchema RawSchema { get; private set; }
    /// <summary>
    /// Every read calls InitializeSchema(false), but registration only runs while RawSchema still
    /// reports Partial.
    /// </summary>
    public new static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }
    /// <summary>
    /// Overrides the base virtual, so code holding a BaseEntity reference gets this type's finished
    /// schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] public override EntitySchema VirtualSchema {
      get { return Schema; }
    }
    /// <summary>
    /// Gives non-virtual access to the same finished schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] public EntitySchema StaticSchema { get { return Schema; } }
    #endregion

    #region SchemaProperties
    /// <summary>
    /// Hides BaseEntity.SchemaProperties and inherits its members. The static fields below stay
    /// null until Schema is read, and any setter given a changed value dereferences one of them.
    /// </summary>
    new public class SchemaProperties : BaseEntity.SchemaProperties 
    {
      public static SchemaDataProperty ParamType;
      public static SchemaDataProperty RawType;
      public static SchemaDataProperty IsArray;
      public static SchemaDataProperty Name;
      public static SchemaDataProperty Order;
      public static SchemaDataProperty Description;
      public static SchemaDataProperty GUID;
      public static SchemaDataProperty ValidateSet;
      public static SchemaDataProperty ASRChoiceRef;
      public static SchemaDataProperty ValidatePattern;
      public static SchemaDataProperty ValidatePatternOptions;
      public static SchemaDataProperty ValidateRangeMin;
      public static SchemaDataProperty ValidateRangeMax;
      public static SchemaDataProperty ValidateLengthMin;
      public static SchemaDataProperty ValidateLengthMax;
      public static SchemaDataProperty IsMandatory;
      public static SchemaDataProperty ASRDisplay;
      public static SchemaDataProperty LIST_ParamSetFilter;
      public static SchemaDataProperty LIST_MandatoryParamSetFilter;
      public static SchemaDataProperty DefaultValue;
      public static SchemaDataProperty DefaultValueRawType;
      /// <summary>
      /// The two SchemaNavLProperty fields back the links stored as IDs; the SchemaNavRProperty
      /// backs the collection read from ParamValueItem's side.
      /// </summary>
      public static SchemaNavLProperty MyParamProxy;
      public static SchemaNavRProperty RT_MyValues;
      public static SchemaNavLProperty MyScriptSpec;
    }
    #endregion
  }
}
