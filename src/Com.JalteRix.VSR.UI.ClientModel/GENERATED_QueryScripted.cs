/*
 * Stores the settings of a selection query as a schema-backed entity: long ids, a name, status
 * fields with a DateTime, id-list strings and a target flag. Seven of its properties send a
 * changed value to their SchemaDataProperty's SetData. The three virtual ones, MyScriptProxy_ID
 * and the two IDLIST_MyMM strings, write their backing field directly, although InitializeSchema
 * still registers descriptors for them. Descriptors are created only when Schema, VirtualSchema or
 * StaticSchema is first read, and the schema is finished on top of SelectionQuery's.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
using System;
using Com.JalteRix.Util.Entities.Framework;

/// <summary>
/// Shares SelectionQuery as its base with QueryDir; its schema is finished on
/// SelectionQuery.Schema.
/// </summary>
public class QueryScripted : SelectionQuery
{
   /// <summary>
   /// Holds ten descriptors, including the three for the virtual properties whose setters never
   /// reference them.
   /// </summary>
   public class SchemaProperties : SelectionQuery.SchemaProperties
   {
      public static SchemaDataProperty RT_ScriptID;
      public static SchemaDataProperty RT_ScriptName;
      public static SchemaDataProperty RT_RefMissing;
      public static SchemaDataProperty RT_RefErrorMsg;
      public static SchemaDataProperty RT_RefLastFound;
      public static SchemaDataProperty RT_IDLIST_ProfileIDs;
      public static SchemaDataProperty DynamicTarget;
      public static SchemaDataProperty MyScriptProxy_ID;
      public static SchemaDataProperty IDLIST_MyMMCredsInputs;
      public static SchemaDataProperty IDLIST_MyMMProfileScriptProxies;
   }

   // NOTES: members prefixed with "virtual" when appropriate

   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected long RT_ScriptID_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string RT_ScriptName_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected bool RT_RefMissing_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string RT_RefErrorMsg_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DateTime RT_RefLastFound_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string RT_IDLIST_ProfileIDs_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected bool DynamicTarget_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected long MyScriptProxy_ID_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string IDLIST_MyMMCredsInputs_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string IDLIST_MyMMProfileScriptProxies_PROP;

   /// <summary>
   /// Writes the fields directly: ids start at 0, flags at false and strings at "".
   /// </summary>
   public QueryScripted()
   {
      RT_ScriptID_PROP = 0;
      RT_ScriptName_PROP = "";
      RT_RefMissing_PROP = false;
      RT_RefErrorMsg_PROP = "";
      // default(DateTime) is DateTime.MinValue, so an unset RT_RefLastFound reads as that value,
      // and assigning DateTime.MinValue to a new instance is a no-op.
      RT_RefLastFound_PROP = default(DateTime);
      RT_IDLIST_ProfileIDs_PROP = "";
      DynamicTarget_PROP = false;
      MyScriptProxy_ID_PROP = 0;
      IDLIST_MyMMCredsInputs_PROP = "";
      IDLIST_MyMMProfileScriptProxies_PROP = "";
   }

   /// <summary>
   /// Factory passed to EntitySchema so the schema can create QueryScripted instances.
   /// </summary>
   static internal QueryScripted CreateEntity()
   { 
      return new QueryScripted();
   }
   
   /// <summary>
   /// The equality check compares longs by value, so assigning 0 to a new instance skips SetData.
   /// </summary>
   public long RT_ScriptID {
      get { return RT_ScriptID_PROP; }
      set { if (RT_ScriptID_PROP == value) return; SchemaProperties.RT_ScriptID.SetData(this, (Object)value); } 
   }

   public string RT_ScriptName {
      get { return RT_ScriptName_PROP; }
      set { if (RT_ScriptName_PROP == value) return; SchemaProperties.RT_ScriptName.SetData(this, (Object)value); } 
   }

   public bool RT_RefMissing {
      get { return RT_RefMissing_PROP; }
      set { if (RT_RefMissing_PROP == value) return; SchemaProperties.RT_RefMissing.SetData(this, (Object)value); } 
   }

   public string RT_RefErrorMsg {
      get { return RT_RefErrorMsg_PROP; }
      set { if (RT_RefErrorMsg_PROP == value) return; SchemaProperties.RT_RefErrorMsg.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// DateTime == compares ticks only, so two values with the same ticks but different Kind count
   /// as equal, and the setter returns early.
   /// </summary>
   public DateTime RT_RefLastFound {
      get { return RT_RefLastFound_PROP; }
      set { if (RT_RefLastFound_PROP == value) return; SchemaProperties.RT_RefLastFound.SetData(this, (Object)value); } 
   }

   public string RT_IDLIST_ProfileIDs {
      get { return RT_IDLIST_ProfileIDs_PROP; }
      set { if (RT_IDLIST_ProfileIDs_PROP == value) return; SchemaProperties.RT_IDLIST_ProfileIDs.SetData(this, (Object)value); } 
   }

   public bool DynamicTarget {
      get { return DynamicTarget_PROP; }
      set { if (DynamicTarget_PROP == value) return; SchemaProperties.DynamicTarget.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// This setter stores the value in the field itself rather than calling
   /// SchemaProperties.MyScriptProxy_ID.SetData. It therefore works even before the schema is
   /// finished, and an override in a derived class can replace this behaviour.
   /// </summary>
   public virtual long MyScriptProxy_ID {
      get { return MyScriptProxy_ID_PROP; }
      set { if (MyScriptProxy_ID_PROP == value) return; MyScriptProxy_ID_PROP = value; } 
   }

   /// <summary>
   /// Same direct-write pattern for a string: only a change in content, or between null and "",
   /// updates the field.
   /// </summary>
   public virtual string IDLIST_MyMMCredsInputs {
      get { return IDLIST_MyMMCredsInputs_PROP; }
      set { if (IDLIST_MyMMCredsInputs_PROP == value) return; IDLIST_MyMMCredsInputs_PROP = value; } 
   }

   public virtual string IDLIST_MyMMProfileScriptProxies {
      get { return IDLIST_MyMMProfileScriptProxies_PROP; }
      set { if (IDLIST_MyMMProfileScriptProxies_PROP == value) return; IDLIST_MyMMProfileScriptProxies_PROP = value; } 
   }

   /// <summary>
   /// The first call creates RawSchema, and a later call with partial false finishes it and assigns
   /// all ten descriptors.
   /// </summary>
   static void InitializeSchema(bool partial=true)
   { 
      // Creates the schema once, with the names "queryscripted" and "QueryScripted" and the
      // CreateEntity factory.
      if (RawSchema == null)
         RawSchema = new EntitySchema(typeof(QueryScripted), CreateEntity,
                              "queryscripted", "QueryScripted");
         
      // NOTE: The partial parameter is used `false` in a static constructor to complete schema creation.
      // However, it's possible to set it to `true` in a static constructor in a derived class that
      // depends on the schema in this class. The recursive static constructor calling behavior allows this to work.
      
      if (!partial && RawSchema.Partial)
      {
         // The parent schema comes from SelectionQuery.Schema, as in QueryDir, so both query types
         // are finished on the same parent.
         var schema = RawSchema.FinishSchema(SelectionQuery.Schema);

         SchemaProperties.RT_ScriptID = schema.AddDataProperty(typeof(long),"RT_ScriptID");
         SchemaProperties.RT_ScriptName = schema.AddDataProperty(typeof(string),"RT_ScriptName");
         SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(bool),"RT_RefMissing");
         SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(string),"RT_RefErrorMsg");
         // DateTime is registered with its own type, and the long ids with typeof(long).
         SchemaProperties.RT_RefLastFound = schema.AddDataProperty(typeof(DateTime),"RT_RefLastFound");
         SchemaProperties.RT_IDLIST_ProfileIDs = schema.AddDataProperty(typeof(string),"RT_IDLIST_ProfileIDs");
         SchemaProperties.DynamicTarget = schema.AddDataProperty(typeof(bool),"DynamicTarget");
         // These three are registered like the others, so the schema lists all ten properties even
         // though their setters bypass the descriptors.
         SchemaProperties.MyScriptProxy_ID = schema.AddDataProperty(typeof(long),"MyScriptProxy_ID");
         SchemaProperties.IDLIST_MyMMCredsInputs = schema.AddDataProperty(typeof(string),"IDLIST_MyMMCredsInputs");
         SchemaProperties.IDLIST_MyMMProfileScriptProxies = schema.AddDataProperty(typeof(string),"IDLIST_MyMMProfileScriptProxies");
      }
   }

   /// <summary>
   /// Only starts the schema, so the seven SetData-based setters need the schema finished before
   /// they are given a changed value.
   /// </summary>
   static QueryScripted()
   {
      InitializeSchema(true);
   }
   
   static internal EntitySchema RawSchema { get; private set; }

   /// <summary>
   /// Finishes the schema on the first read. Later reads skip the completion block once RawSchema
   /// no longer reports Partial.
   /// </summary>
   static public EntitySchema Schema {
         get { InitializeSchema(false); return RawSchema; }
   }

     
   /// <summary>
   /// Gives code holding a SelectionQuery or BaseEntity reference this type's finished schema.
   /// </summary>
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public override EntitySchema VirtualSchema {
         get { return Schema; }
   }
      
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public EntitySchema StaticSchema {
         get { return Schema; }
   }
}
} // end namespace
