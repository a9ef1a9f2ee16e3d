/*
 * Defines two schema-backed entities: the options of a directory query, and a service response
 * that carries key and display sets plus error and paging flags. Each class keeps its values in
 * protected backing fields. Its public setters return early on an unchanged value and otherwise
 * pass the new value to a SchemaDataProperty's SetData instead of assigning the field. Schemas are
 * built in two steps: the static constructor creates a partial EntitySchema, and the first read of
 * Schema finishes it against the parent schema and fills the SchemaProperties fields. Those fields
 * stay null until then, so Schema must have been read before any setter passes on a changed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Util;
using System.IO;
using System.Security.Cryptography;


namespace Com.JalteRix.VSR.Base.ModelData {
/**
 * QueryDir: Queries for LDAP/AD/ACF2/RACF/ICP directory elements
**/
public class QueryDir : SelectionQuery {

//*****************************************
//  Properties
//*****************************************

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirSearchOptions OptDirSearch_PROP;	   // Type of directory element search
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected bool OptDirFltNested_PROP;	   // Nested groups search
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirFltGroupProps OptDirFltGroupProp_PROP;	   // Group property filter
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirFltUserProps OptDirFltUserProp_PROP;	   // User property filter
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirFltElemTypes OptDirFltElemType_PROP;	   // Element type filter
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirFltAttribute_PROP;	   // LDAP search attribute
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirFltValue_PROP;	   // LDAP search attribute value
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirFltLdap_PROP;	   // Custom LDAP search filter
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirKeyOptions OptDirKey_PROP;	   // Key display value
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirCustomKey_PROP;	   // LDAP attribute to use as key
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected DirDisplayOptions OptDirDisplay_PROP;	   // Result display option
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirCustomDisplay_PROP;	   // LDAP attributes to use as display value
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string OptDirDomain_PROP;	   // Forest containing search base
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ValDirScope_PROP;	   // Directory query search base

//*****************************************
//  Constructors
//*****************************************

	public QueryDir() {
		// Defaults give an unfiltered search: every group, user and element type is allowed,
		// nested search is off, and all strings are empty rather than null, so the setters'
		// equality checks compare against "" on first use.
		OptDirSearch_PROP = DirSearchOptions.dirOptBaseOUs;
		OptDirFltNested_PROP = false;
		OptDirFltGroupProp_PROP = DirFltGroupProps.fltAll;
		OptDirFltUserProp_PROP = DirFltUserProps.fltAll;
		OptDirFltElemType_PROP = DirFltElemTypes.fltElemAll;
		OptDirFltAttribute_PROP = "";
		OptDirFltValue_PROP = "";
		OptDirFltLdap_PROP = "";
		// The key and display options start at their enum's zero value rather than at a named
		// member.
		OptDirKey_PROP = 0;
		OptDirCustomKey_PROP = "";
		OptDirDisplay_PROP = 0;
		OptDirCustomDisplay_PROP = "";
		OptDirDomain_PROP = "";
		ValDirScope_PROP = "";
	}

	/// <summary>
	/// Passed to the EntitySchema constructor as the factory for new instances, so the schema can
	/// build entities without calling the constructor directly.
	/// </summary>
	internal static QueryDir CreateEntity() {
		QueryDir entityNew = new QueryDir();
		return entityNew;
	}

//*****************************************
//  Property accessors
//*****************************************

	public virtual DirSearchOptions OptDirSearch {	// Type of directory element search
		get { return OptDirSearch_PROP; } 
		// The early return means SetData runs only on a real change; for the string properties the
		// == check is value equality, so assigning an equal string also does nothing.
		set { if(OptDirSearch_PROP == value) return;
			SchemaProperties.OptDirSearch.SetData(this, value); } }

	public virtual bool OptDirFltNested {	// Nested groups search
		get { return OptDirFltNested_PROP; } 
		set { if(OptDirFltNested_PROP == value) return;
			SchemaProperties.OptDirFltNested.SetData(this, value); } }

	public virtual DirFltGroupProps OptDirFltGroupProp {	// Group property filter
		get { return OptDirFltGroupProp_PROP; } 
		set { if(OptDirFltGroupProp_PROP == value) return;
			SchemaProperties.OptDirFltGroupProp.SetData(this, value); } }

	public virtual DirFltUserProps OptDirFltUserProp {	// User property filter
		get { return OptDirFltUserProp_PROP; } 
		set { if(OptDirFltUserProp_PROP == value) return;
			SchemaProperties.OptDirFltUserProp.SetData(this, value); } }

	public virtual DirFltElemTypes OptDirFltElemType {	// Element type filter
		get { return OptDirFltElemType_PROP; } 
		set { if(OptDirFltElemType_PROP == value) return;
			SchemaProperties.OptDirFltElemType.SetData(this, value); } }

	public virtual string OptDirFltAttribute {	// LDAP search attribute
		get { return OptDirFltAttribute_PROP; } 
		set { if(OptDirFltAttribute_PROP == value) return;
			SchemaProperties.OptDirFltAttribute.SetData(this, value); } }

	public virtual string OptDirFltValue {	// LDAP search attribute value
		get { return OptDirFltValue_PROP; } 
		set { if(OptDirFltValue_PROP == value) return;
			SchemaProperties.OptDirFltValue.SetData(this, value); } }

	public virtual string OptDirFltLdap {	// Custom LDAP search filter
		get { return OptDirFltLdap_PROP; } 
		set { if(OptDirFltLdap_PROP == value) return;
			SchemaProperties.OptDirFltLdap.SetData(this, value); } }

	public virtual DirKeyOptions OptDirKey {	// Key display value
		get { return OptDirKey_PROP; } 
		set { if(OptDirKey_PROP == value) return;
			SchemaProperties.OptDirKey.SetData(this, value); } }

	public virtual string OptDirCustomKey {	// LDAP attribute to use as key
		get { return OptDirCustomKey_PROP; } 
		set { if(OptDirCustomKey_PROP == value) return;
			SchemaProperties.OptDirCustomKey.SetData(this, value); } }

	public virtual DirDisplayOptions OptDirDisplay {	// Result display option
		get { return OptDirDisplay_PROP; } 
		set { if(OptDirDisplay_PROP == value) return;
			SchemaProperties.OptDirDisplay.SetData(this, value); } }

	public virtual string OptDirCustomDisplay {	// LDAP attributes to use as display value
		get { return OptDirCustomDisplay_PROP; } 
		set { if(OptDirCustomDisplay_PROP == value) return;
			SchemaProperties.OptDirCustomDisplay.SetData(this, value); } }

	public virtual string OptDirDomain {	// Forest containing search base
		get { return OptDirDomain_PROP; } 
		set { if(OptDirDomain_PROP == value) return;
			SchemaProperties.OptDirDomain.SetData(this, value); } }

	public virtual string ValDirScope {	// Directory query search base
		get { return ValDirScope_PROP; } 
		set { if(ValDirScope_PROP == value) return;
			SchemaProperties.ValDirScope.SetData(this, value); } }

//*****************************************
// Schema: Ensures schema is built lazily
//*****************************************

	private static void InitializeSchema(bool partial=true) {
		// The static constructor calls this with partial left true, so at type load only this
		// empty schema shell exists and no properties are registered yet.
		if(RawSchema == null) {
			RawSchema = new EntitySchema(typeof(QueryDir), CreateEntity,
				"querydir", "QueryDir");
		}
		
		// Property registration needs both a non-partial request and a still-partial schema, so
		// only Schema's getter can trigger it, and the Partial check is what stops a later read
		// from adding the same properties again.
		if (! partial && RawSchema.Partial) {
			// The finished schema is built on SelectionQuery.Schema, so the parent's properties
			// are part of it before the ones added below.
			EntitySchema schema = RawSchema.FinishSchema(SelectionQuery.Schema);

			// The enum-typed options (search type, group, user and element filters, key, display)
			// are registered as int, while the nested flag is bool and the rest are string.
			SchemaProperties.OptDirSearch = schema.AddDataProperty(typeof(int), 
				"OptDirSearch");

			SchemaProperties.OptDirFltNested = schema.AddDataProperty(typeof(bool), 
				"OptDirFltNested");

			SchemaProperties.OptDirFltGroupProp = schema.AddDataProperty(typeof(int), 
				"OptDirFltGroupProp");

			SchemaProperties.OptDirFltUserProp = schema.AddDataProperty(typeof(int), 
				"OptDirFltUserProp");

			SchemaProperties.OptDirFltElemType = schema.AddDataProperty(typeof(int), 
				"OptDirFltElemType");

			SchemaProperties.OptDirFltAttribute = schema.AddDataProperty(typeof(string), 
				"OptDirFltAttribute");

			SchemaProperties.OptDirFltValue = schema.AddDataProperty(typeof(string), 
				"OptDirFltValue");

			SchemaProperties.OptDirFltLdap = schema.AddDataProperty(typeof(string), 
				"OptDirFltLdap");

			SchemaProperties.OptDirKey = schema.AddDataProperty(typeof(int), 
				"OptDirKey");

			SchemaProperties.OptDirCustomKey = schema.AddDataProperty(typeof(string), 
				"OptDirCustomKey");

			SchemaProperties.OptDirDisplay = schema.AddDataProperty(typeof(int), 
				"OptDirDisplay");

			SchemaProperties.OptDirCustomDisplay = schema.AddDataProperty(typeof(string), 
				"OptDirCustomDisplay");

			SchemaProperties.OptDirDomain = schema.AddDataProperty(typeof(string), 
				"OptDirDomain");

			SchemaProperties.ValDirScope = schema.AddDataProperty(typeof(string), 
				"ValDirScope");

		}
	}
	/// <summary>
	/// Builds only the partial schema, so loading the type stays cheap and the full property list
	/// waits until Schema is first read.
	/// </summary>
	static QueryDir() {
		InitializeSchema();
	}


	internal static EntitySchema RawSchema {
		get; 
		private set;
	}

	// The Schema property is public

	public static EntitySchema Schema {
		// Each read calls InitializeSchema(false), and after the first completed pass the Partial
		// check makes that call add nothing, so later reads just return the stored schema.
		get { InitializeSchema(false); return RawSchema; }
	}

	/// <summary>
	/// Derives from the parent's SchemaProperties, so the parent's static property handles can also
	/// be reached through this nested class; the fields below stay null until Schema has been read.
	/// </summary>
	public class SchemaProperties : SelectionQuery.SchemaProperties {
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

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public override EntitySchema VirtualSchema {	// VirtualSchemaAccessor
		// Returns the static Schema, so reading it on an instance through a base-typed reference
		// also completes this class's schema.
		get { return Schema; }
	}
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public EntitySchema StaticSchema {
		get { return Schema; }
	}

//*****************************************
  // ComputedProperities
//*****************************************

	public override string RT_DisplayValue { 
		// Always empty for this type, whatever options are set.
		get { return ""; }
		}

	public override void SetComputedProps() {	// SetComputedProps
	  // The base computation runs first, then the input-name field is set to "SearchBase", so that
	  // is its value when this method returns.
	  base.SetComputedProps();
		RT_InputNames_PROP = "SearchBase";
	}
}	// End of QueryDir Class definition


/**
 * QueryResult: service layer response
**/
public class QueryResult : BaseEntity {

//*****************************************
//  Properties
//*****************************************

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected int Count_PROP;	   // Number of items returned
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string KeySet_PROP;	   // Pickup values: Set of pipeline-separated values
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string DisplaySet_PROP;	   // Display values: Set of pipeline-separated values
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected bool HasMore_PROP;	   // Indicates more values are available
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected bool HasError_PROP;	   // Indicates error condition is present
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ErrorMsg_PROP;	   // Error message
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string InteractiveReport_PROP;

//*****************************************
//  Constructors
//*****************************************

	public QueryResult() {
		// A fresh result has no items, empty key and display strings, no further data, and no
		// error.
		Count_PROP = 0;
		KeySet_PROP = "";
		DisplaySet_PROP = "";
		HasMore_PROP = false;
		HasError_PROP = false;
		ErrorMsg_PROP = "";
		InteractiveReport_PROP = "";
	}

	/// <summary>
	/// Handed to the EntitySchema constructor below as this type's instance factory.
	/// </summary>
	internal static QueryResult CreateEntity() {
		QueryResult entityNew = new QueryResult();
		return entityNew;
	}

//*****************************************
//  Property accessors
//*****************************************

	public virtual int Count {	// Number of items returned
		get { return Count_PROP; } 
		// As in QueryDir, SetData is reached only when the value actually changes.
		set { if(Count_PROP == value) return;
			SchemaProperties.Count.SetData(this, value); } }

	public virtual string KeySet {	// Pickup values: Set of pipeline-separated values
		get { return KeySet_PROP; } 
		set { if(KeySet_PROP == value) return;
			SchemaProperties.KeySet.SetData(this, value); } }

	public virtual string DisplaySet {	// Display values: Set of pipeline-separated values
		get { return DisplaySet_PROP; } 
		set { if(DisplaySet_PROP == value) return;
			SchemaProperties.DisplaySet.SetData(this, value); } }

	public virtual bool HasMore {	// Indicates more values are available
		get { return HasMore_PROP; } 
		set { if(HasMore_PROP == value) return;
			SchemaProperties.HasMore.SetData(this, value); } }

	public virtual bool HasError {	// Indicates error condition is present
		get { return HasError_PROP; } 
		set { if(HasError_PROP == value) return;
			SchemaProperties.HasError.SetData(this, value); } }

	public virtual string ErrorMsg {	// Error message
		get { return ErrorMsg_PROP; } 
		set { if(ErrorMsg_PROP == value) return;
			SchemaProperties.ErrorMsg.SetData(this, value); } }

	public virtual string InteractiveReport {
		get { return InteractiveReport_PROP; } 
		set { if(InteractiveReport_PROP == value) return;
			SchemaProperties.InteractiveReport.SetData(this, value); } }

//*****************************************
// Schema: Ensures schema is built lazily
//*****************************************

	private static void InitializeSchema(bool partial=true) {
		// Only the schema shell is created here on type load; properties are added once Schema is
		// read.
		if(RawSchema == null) {
			RawSchema = new EntitySchema(typeof(QueryResult), CreateEntity,
				"queryresult", "QueryResult");
		}
		
		// The same two-step rule as QueryDir: properties are added once, on the first Schema read,
		// and only while the schema is partial.
		if (! partial && RawSchema.Partial) {
			// The result's schema is built on BaseEntity.Schema rather than on a query schema,
			// since QueryResult derives directly from BaseEntity.
			EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);

			// Count is an int, the two sets, the error message and the report are strings, and
			// HasMore and HasError are bools.
			SchemaProperties.Count = schema.AddDataProperty(typeof(int), 
				"Count");

			SchemaProperties.KeySet = schema.AddDataProperty(typeof(string), 
				"KeySet");

			SchemaProperties.DisplaySet = schema.AddDataProperty(typeof(string), 
				"DisplaySet");

			SchemaProperties.HasMore = schema.AddDataProperty(typeof(bool), 
				"HasMore");

			SchemaProperties.HasError = schema.AddDataProperty(typeof(bool), 
				"HasError");

			SchemaProperties.ErrorMsg = schema.AddDataProperty(typeof(string), 
				"ErrorMsg");

			SchemaProperties.InteractiveReport = schema.AddDataProperty(typeof(string), 
				"InteractiveReport");

		}
	}
	/// <summary>
	/// The static constructor runs only the partial step, the same as in QueryDir.
	/// </summary>
	static QueryResult() {
		InitializeSchema();
	}


	internal static EntitySchema RawSchema {
		get; 
		private set;
	}

	// The Schema property is public

	public static EntitySchema Schema {
		// Every read asks for the full schema; after the first completed pass the Partial check
		// turns this into a plain lookup.
		get { InitializeSchema(false); return RawSchema; }
	}

	/// <summary>
	/// These handles are what the property setters call SetData on, so they must be filled by a
	/// Schema read first.
	/// </summary>
	public class SchemaProperties : BaseEntity.SchemaProperties {
		public static SchemaDataProperty Count;
		public static SchemaDataProperty KeySet;
		public static SchemaDataProperty DisplaySet;
		public static SchemaDataProperty HasMore;
		public static SchemaDataProperty HasError;
		public static SchemaDataProperty ErrorMsg;
		public static SchemaDataProperty InteractiveReport;
		}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public override EntitySchema VirtualSchema {	// VirtualSchemaAccessor
		// Through the static Schema, any instance-level schema lookup also completes this type's
		// schema.
		get { return Schema; }
	}
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public EntitySchema StaticSchema {
		get { return Schema; }
	}

	/// <summary>
	/// Only the error fields are set, so Count stays 0, both sets stay empty and HasMore stays
	/// false; an empty error string still leaves HasError true.
	/// </summary>
	public static QueryResult CreateWithError(string error) {
		QueryResult res = new QueryResult();
		// HasError starts false, so this assignment always goes through SetData and needs the
		// completed schema.
		res.HasError = true; 
		res.ErrorMsg = error;
		return res;
	}
	/// <summary>
	/// Keys and display values are joined independently, and nothing here checks that the two
	/// collections have the same length or line up item by item.
	/// </summary>
	public static QueryResult Create(IEnumerable<string> keys, IEnumerable<string> vals, bool hasMore = false) {
		QueryResult res = new QueryResult();
		{ 
			// The separator is the first character of the string GetStrCollSeparator returns for
			// the KeySet property, with "\n" passed as its second argument.
			char sep = ModelHelper.GetStrCollSeparator(QueryResult.SchemaProperties.KeySet, 
				"\n")[0];
			res.KeySet = StrHelper.CollToString(keys, sep, true, sep, ' '); 
		}
		// Count is taken from keys alone by a separate enumeration, so for keys ["a","b"] and any
		// vals, Count is 2, and a lazily built sequence is enumerated a second time here.
		res.Count = keys.Count(); 
		{
			// DisplaySet gets its own separator lookup through its own schema property, so the key
			// and display strings can use different separators.
			char sep = ModelHelper.GetStrCollSeparator(QueryResult.SchemaProperties.DisplaySet,
				"\n")[0];
			res.DisplaySet = StrHelper.CollToString(vals, sep, true, sep, ' ');
		}
		// When hasMore is left at false, this matches the initial value and the setter returns
		// without calling SetData.
		res.HasMore = hasMore;
		return res;
	}
}	// End of QueryResult Class definition


}	// End of model namespace
