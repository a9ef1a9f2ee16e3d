/*
 * Holds a set of query options as a schema-backed entity: a search mode, a flag, several enum
 * filters, and string settings for filter text, custom key and display, domain and scope. Each
 * public property getter reads its protected _PROP field. A setter given a changed value does not
 * store it here; it hands the value to the matching static SchemaDataProperty's SetData. Those
 * SchemaDataProperty fields are filled only when InitializeSchema runs with partial false, on the
 * first read of Schema, VirtualSchema or StaticSchema. The static constructor only creates the
 * bare EntitySchema, so that first read must come before any setter is given a changed value.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
using System;
using Com.JalteRix.Util.Entities.Framework;

/// <summary>
/// Derives from SelectionQuery, and SelectionQuery.Schema is the schema this class's own schema is
/// finished on.
/// </summary>
public class QueryDir : SelectionQuery
{
   /// <summary>
   /// Extends the parent's SchemaProperties, so QueryDir.SchemaProperties reaches both the
   /// inherited descriptors and these. Every field here stays null until InitializeSchema(false)
   /// assigns it.
   /// </summary>
   public class SchemaProperties : SelectionQuery.SchemaProperties
   {
      public static SchemaDataProperty OptDirSearch;
      public static SchemaDataProperty OptDirFltNested;
      public static SchemaDataProperty OptDirFltGroupProp;
      public static SchemaDataProperty OptDirFltUserProp;
      public static SchemaDataProperty OptDirFltElemType;
      public static SchemaDataProperty OptDirFltAttribute;
      public static SchemaDataProperty OptDirFltValue;
      public static SchemaDataProperty OptDirFltLdap;
      public static SchemaDataProperty OptDirKey;
      public static SchemaDataProperty OptDirCustomKey;
      public static SchemaDataProperty OptDirDisplay;
      public static SchemaDataProperty OptDirCustomDisplay;
      public static SchemaDataProperty OptDirDomain;
      public static SchemaDataProperty ValDirScope;
   }

   // NOTES: members prefixed with "virtual" when appropriate

   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirSearchOptions OptDirSearch_PROP;
   /// <summary>
   /// DebuggerBrowsable Never hides each backing field from debugger windows, so only the public
   /// properties show. The fields are protected, so derived classes can read them directly.
   /// </summary>
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected bool OptDirFltNested_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirFltGroupProps OptDirFltGroupProp_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirFltUserProps OptDirFltUserProp_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirFltElemTypes OptDirFltElemType_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirFltAttribute_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirFltValue_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirFltLdap_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirKeyOptions OptDirKey_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirCustomKey_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected DirDisplayOptions OptDirDisplay_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirCustomDisplay_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string OptDirDomain_PROP;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string ValDirScope_PROP;

   /// <summary>
   /// Sets every backing field directly and bypasses SetData, so defaults never pass through the
   /// descriptors. Strings start as "" rather than null: assigning "" later is a no-op, while
   /// assigning null counts as a change.
   /// </summary>
   public QueryDir()
   {
      // The search mode starts at dirOptBaseOUs, and the three filter enums start at their fltAll
      // and fltElemAll members.
      OptDirSearch_PROP = DirSearchOptions.dirOptBaseOUs;
      OptDirFltNested_PROP = false;
      OptDirFltGroupProp_PROP = DirFltGroupProps.fltAll;
      OptDirFltUserProp_PROP = DirFltUserProps.fltAll;
      OptDirFltElemType_PROP = DirFltElemTypes.fltElemAll;
      OptDirFltAttribute_PROP = "";
      OptDirFltValue_PROP = "";
      OptDirFltLdap_PROP = "";
      // Key and display both default to their DN members, and their custom strings start empty.
      OptDirKey_PROP = DirKeyOptions.dirKeyDN;
      OptDirCustomKey_PROP = "";
      OptDirDisplay_PROP = DirDisplayOptions.dirDspDN;
      OptDirCustomDisplay_PROP = "";
      OptDirDomain_PROP = "";
      ValDirScope_PROP = "";
   }

   /// <summary>
   /// Factory handed to EntitySchema in InitializeSchema, so the schema can build new QueryDir
   /// instances.
   /// </summary>
   static internal QueryDir CreateEntity()
   { 
      return new QueryDir();
   }
   
   /// <summary>
   /// Every property below follows this pattern. The getter returns the field. The setter returns
   /// early when the new value equals the stored one; otherwise it passes the boxed value and this
   /// instance to the descriptor's SetData.
   /// </summary>
   public DirSearchOptions OptDirSearch {
      get { return OptDirSearch_PROP; }
      // Example: on a new instance OptDirSearch is dirOptBaseOUs, so assigning dirOptBaseOUs stops
      // at the equality check and SetData is never reached.
      set { if (OptDirSearch_PROP == value) return; SchemaProperties.OptDirSearch.SetData(this, (Object)value); } 
   }

   public bool OptDirFltNested {
      get { return OptDirFltNested_PROP; }
      set { if (OptDirFltNested_PROP == value) return; SchemaProperties.OptDirFltNested.SetData(this, (Object)value); } 
   }

   public DirFltGroupProps OptDirFltGroupProp {
      get { return OptDirFltGroupProp_PROP; }
      set { if (OptDirFltGroupProp_PROP == value) return; SchemaProperties.OptDirFltGroupProp.SetData(this, (Object)value); } 
   }

   public DirFltUserProps OptDirFltUserProp {
      get { return OptDirFltUserProp_PROP; }
      set { if (OptDirFltUserProp_PROP == value) return; SchemaProperties.OptDirFltUserProp.SetData(this, (Object)value); } 
   }

   public DirFltElemTypes OptDirFltElemType {
      get { return OptDirFltElemType_PROP; }
      set { if (OptDirFltElemType_PROP == value) return; SchemaProperties.OptDirFltElemType.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// For strings, == compares content, so assigning a different string object with the same
   /// characters also returns early.
   /// </summary>
   public string OptDirFltAttribute {
      get { return OptDirFltAttribute_PROP; }
      set { if (OptDirFltAttribute_PROP == value) return; SchemaProperties.OptDirFltAttribute.SetData(this, (Object)value); } 
   }

   public string OptDirFltValue {
      get { return OptDirFltValue_PROP; }
      set { if (OptDirFltValue_PROP == value) return; SchemaProperties.OptDirFltValue.SetData(this, (Object)value); } 
   }

   public string OptDirFltLdap {
      get { return OptDirFltLdap_PROP; }
      set { if (OptDirFltLdap_PROP == value) return; SchemaProperties.OptDirFltLdap.SetData(this, (Object)value); } 
   }

   public DirKeyOptions OptDirKey {
      get { return OptDirKey_PROP; }
      set { if (OptDirKey_PROP == value) return; SchemaProperties.OptDirKey.SetData(this, (Object)value); } 
   }

   public string OptDirCustomKey {
      get { return OptDirCustomKey_PROP; }
      set { if (OptDirCustomKey_PROP == value) return; SchemaProperties.OptDirCustomKey.SetData(this, (Object)value); } 
   }

   public DirDisplayOptions OptDirDisplay {
      get { return OptDirDisplay_PROP; }
      set { if (OptDirDisplay_PROP == value) return; SchemaProperties.OptDirDisplay.SetData(this, (Object)value); } 
   }

   public string OptDirCustomDisplay {
      get { return OptDirCustomDisplay_PROP; }
      set { if (OptDirCustomDisplay_PROP == value) return; SchemaProperties.OptDirCustomDisplay.SetData(this, (Object)value); } 
   }

   public string OptDirDomain {
      get { return OptDirDomain_PROP; }
      set { if (OptDirDomain_PROP == value) return; SchemaProperties.OptDirDomain.SetData(this, (Object)value); } 
   }

   public string ValDirScope {
      get { return ValDirScope_PROP; }
      set { if (ValDirScope_PROP == value) return; SchemaProperties.ValDirScope.SetData(this, (Object)value); } 
   }

   /// <summary>
   /// Sets up the schema in two stages. The first call creates RawSchema, and a call with partial
   /// false then finishes it. The default of true lets the static constructor, or a derived class's
   /// static constructor, start this schema without finishing it.
   /// </summary>
   static void InitializeSchema(bool partial=true)
   { 
      // The null check creates the schema only once, whichever runs first: the static constructor
      // or the Schema getter. The CreateEntity factory and the names "querydir" and "QueryDir" go
      // to the EntitySchema constructor.
      if (RawSchema == null)
         RawSchema = new EntitySchema(typeof(QueryDir), CreateEntity,
                              "querydir", "QueryDir");
         
      // NOTE: The partial parameter is used `false` in a static constructor to complete schema creation.
      // However, it's possible to set it to `true` in a static constructor in a derived class that
      // depends on the schema in this class. The recursive static constructor calling behavior allows this to work.
      
      if (!partial && RawSchema.Partial)
      {
         // The parent schema is fetched through SelectionQuery.Schema and passed to FinishSchema,
         // which returns the schema the properties below are added to.
         var schema = RawSchema.FinishSchema(SelectionQuery.Schema);

         // Enum-backed properties are registered with typeof(int) as their data type, while bool
         // and string properties use their own types. Each name string matches its C# property
         // name.
         SchemaProperties.OptDirSearch = schema.AddDataProperty(typeof(int),"OptDirSearch");
         SchemaProperties.OptDirFltNested = schema.AddDataProperty(typeof(bool),"OptDirFltNested");
         SchemaProperties.OptDirFltGroupProp = schema.AddDataProperty(typeof(int),"OptDirFltGroupProp");
         SchemaProperties.OptDirFltUserProp = schema.AddDataProperty(typeof(int),"OptDirFltUserProp");
         SchemaProperties.OptDirFltElemType = schema.AddDataProperty(typeof(int),"OptDirFltElemType");
         SchemaProperties.OptDirFltAttribute = schema.AddDataProperty(typeof(string),"OptDirFltAttribute");
         SchemaProperties.OptDirFltValue = schema.AddDataProperty(typeof(string),"OptDirFltValue");
         SchemaProperties.OptDirFltLdap = schema.AddDataProperty(typeof(string),"OptDirFltLdap");
         SchemaProperties.OptDirKey = schema.AddDataProperty(typeof(int),"OptDirKey");
         SchemaProperties.OptDirCustomKey = schema.AddDataProperty(typeof(string),"OptDirCustomKey");
         SchemaProperties.OptDirDisplay = schema.AddDataProperty(typeof(int),"OptDirDisplay");
         SchemaProperties.OptDirCustomDisplay = schema.AddDataProperty(typeof(string),"OptDirCustomDisplay");
         SchemaProperties.OptDirDomain = schema.AddDataProperty(typeof(string),"OptDirDomain");
         SchemaProperties.ValDirScope = schema.AddDataProperty(typeof(string),"ValDirScope");
      }
   }

   /// <summary>
   /// Calls only InitializeSchema(true), so a bare schema exists from type initialisation on, while
   /// the descriptors wait for the first Schema read.
   /// </summary>
   static QueryDir()
   {
      InitializeSchema(true);
   }
   
   /// <summary>
   /// Returns the schema in whatever state it is in, so internal callers reading it directly may
   /// get a partial schema whose descriptors are still null.
   /// </summary>
   static internal EntitySchema RawSchema { get; private set; }

   /// <summary>
   /// Finishes the schema on demand before returning it. Once RawSchema no longer reports Partial,
   /// later reads skip the completion block and just return it.
   /// </summary>
   static public EntitySchema Schema {
         get { InitializeSchema(false); return RawSchema; }
   }

     
   /// <summary>
   /// Code holding a base-class reference gets QueryDir's finished schema through this override,
   /// via the same static getter.
   /// </summary>
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public override EntitySchema VirtualSchema {
         get { return Schema; }
   }
      
   /// <summary>
   /// Non-virtual counterpart that returns the same object as Schema.
   /// </summary>
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public EntitySchema StaticSchema {
         get { return Schema; }
   }
}
} // end namespace
