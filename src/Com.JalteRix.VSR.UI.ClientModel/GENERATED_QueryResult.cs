/*
 * Carries the outcome of a query as a schema-backed entity: a count, key and display text, a
 * has-more flag, an error flag with its message, and report text. Getters read the protected _PROP
 * fields, and a setter given a changed value passes it to the matching SchemaDataProperty's
 * SetData. The descriptors are created the first time Schema, VirtualSchema or StaticSchema is
 * read, when InitializeSchema(false) finishes the schema on top of BaseEntity's.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
using System;
using Com.JalteRix.Util.Entities.Framework;

/// <summary>
/// Derives directly from BaseEntity rather than from a query type.
/// </summary>
public class QueryResult : BaseEntity
{
   public class SchemaProperties : BaseEntity.SchemaProperties
   {
      public static SchemaDataProperty Count;
      public static SchemaDataProperty KeySet;
      public static SchemaDataProperty DisplaySet;
      public static SchemaDataProperty HasMore;
      public static SchemaDataProperty HasError;
      public static SchemaDataProperty ErrorMsg;
      public static SchemaDataProperty InteractiveReport;
   }

   // NOTES: members prefixed with "virtual" when appropriate

   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected int Count_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string KeySet_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string DisplaySet_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected bool HasMore_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected bool HasError_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string ErrorMsg_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string InteractiveReport_PROP;

   /// <summary>
   /// Defaults are written to the fields directly: Count is 0, both flags are false, and every
   /// string is empty rather than null.
   /// </summary>
   public QueryResult()
   {
      Count_PROP = 0;
      KeySet_PROP = "";
      DisplaySet_PROP = "";
      HasMore_PROP = false;
      HasError_PROP = false;
      ErrorMsg_PROP = "";
      InteractiveReport_PROP = "";
   }

   /// <summary>
   /// Factory passed to EntitySchema so the schema can create QueryResult instances.
   /// </summary>
   static internal QueryResult CreateEntity()
   { 
      return new QueryResult();
   }
   
   /// <summary>
   /// Assigning Count its current value, such as 0 on a new instance, returns before SetData. Any
   /// other int is boxed as object and goes to SetData.
   /// </summary>
   public int Count {
      get { return Count_PROP; }
      set { if (Count_PROP == value) return; SchemaProperties.Count.SetData(this, (Object)value); } 
   }

   public string KeySet {
      get { return KeySet_PROP; }
      set { if (KeySet_PROP == value) return; SchemaProperties.KeySet.SetData(this, (Object)value); } 
   }

   public string DisplaySet {
      get { return DisplaySet_PROP; }
      set { if (DisplaySet_PROP == value) return; SchemaProperties.DisplaySet.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// HasMore and HasError are separate flags, and the code does not tie either one to Count or to
   /// ErrorMsg.
   /// </summary>
   public bool HasMore {
      get { return HasMore_PROP; }
      set { if (HasMore_PROP == value) return; SchemaProperties.HasMore.SetData(this, (Object)value); } 
   }

   public bool HasError {
      get { return HasError_PROP; }
      set { if (HasError_PROP == value) return; SchemaProperties.HasError.SetData(this, (Object)value); } 
   }

   public string ErrorMsg {
      get { return ErrorMsg_PROP; }
      set { if (ErrorMsg_PROP == value) return; SchemaProperties.ErrorMsg.SetData(this, (Object)value); } 
   }

   public string InteractiveReport {
      get { return InteractiveReport_PROP; }
      set { if (InteractiveReport_PROP == value) return; SchemaProperties.InteractiveReport.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// Works as in the query entities: the first call creates RawSchema, and a call with partial
   /// false finishes it and assigns the descriptors.
   /// </summary>
   static void InitializeSchema(bool partial=true)
   { 
      // Creates the schema once, with the names "queryresult" and "QueryResult" and the
      // CreateEntity factory.
      if (RawSchema == null)
         RawSchema = new EntitySchema(typeof(QueryResult), CreateEntity,
                              "queryresult", "QueryResult");
         
      // NOTE: The partial parameter is used `false` in a static constructor to complete schema creation.
      // However, it's possible to set it to `true` in a static constructor in a derived class that
      // depends on the schema in this class. The recursive static constructor calling behavior allows this to work.
      
      if (!partial && RawSchema.Partial)
      {
         // This schema is finished on top of BaseEntity.Schema rather than a query schema.
         var schema = RawSchema.FinishSchema(BaseEntity.Schema);

         // Count is registered as int and both flags as bool; the four remaining properties are
         // strings, matching the field types.
         SchemaProperties.Count = schema.AddDataProperty(typeof(int),"Count");
         SchemaProperties.KeySet = schema.AddDataProperty(typeof(string),"KeySet");
         SchemaProperties.DisplaySet = schema.AddDataProperty(typeof(string),"DisplaySet");
         SchemaProperties.HasMore = schema.AddDataProperty(typeof(bool),"HasMore");
         SchemaProperties.HasError = schema.AddDataProperty(typeof(bool),"HasError");
         SchemaProperties.ErrorMsg = schema.AddDataProperty(typeof(string),"ErrorMsg");
         SchemaProperties.InteractiveReport = schema.AddDataProperty(typeof(string),"InteractiveReport");
      }
   }

   /// <summary>
   /// Only starts the schema, so the descriptors stay null until Schema is first read.
   /// </summary>
   static QueryResult()
   {
      InitializeSchema(true);
   }
   
   static internal EntitySchema RawSchema { get; private set; }

   /// <summary>
   /// Every read calls InitializeSchema(false), but the completion block runs only while RawSchema
   /// reports Partial.
   /// </summary>
   static public EntitySchema Schema {
         get { InitializeSchema(false); return RawSchema; }
   }

     
   /// <summary>
   /// Gives code holding a BaseEntity reference this type's finished schema.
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
