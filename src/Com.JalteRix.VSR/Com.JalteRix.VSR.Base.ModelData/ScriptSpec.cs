/*
 * An abstract script entity holds tag, name, type and error data plus runtime lists, with a
 * navigator to its ScriptParameter children. Every data property reads its protected backing field
 * but writes through its SchemaDataProperty, and skips the write when the value is unchanged.
 * SetComputedProps fills the owner and tag names and resets both ID lists to empty. Subclasses
 * such as ScriptSequence refill those lists after calling the base. The schema is created with a
 * null entity factory, as fits an abstract class, and is finished lazily on the first Schema read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelFramework;

namespace Com.JalteRix.VSR.Base.ModelData
{
	#region CLASS: ScriptSpec
	public abstract class ScriptSpec : ScriptItem, IIDListTags
	{
		#region INSTANTIATION

		/// <summary>
		/// Starts every string field at empty rather than null and Type at Unknown, so getters and
		/// the setters' equality checks see a defined value before any data is loaded.
		/// </summary>
		public ScriptSpec()
		{
			IDLIST_Tags_PROP = "";
			RT_IDLIST_ParamIDs_PROP = "";
			FQScriptName_PROP = "";
			RT_LIST_TagNames_PROP = "";
			Type_PROP = ScriptType.Unknown;
			RT_IDLIST_ScriptIDs_PROP = "";
			RT_ErrorMsg_PROP = "";
		}

		#endregion

		#region CLASS MEMBERS

		#region CLASS Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string IDLIST_Tags_PROP;

		#region PROP: IDLIST_Tags

		public virtual string IDLIST_Tags
		{ 
			get { return IDLIST_Tags_PROP; }
			set
			{ 
				// The setter never assigns the field itself; SetData on the schema property is the
				// only write path, and an equal value returns before it is reached.
				if (IDLIST_Tags_PROP == value)
					return;

				SchemaProperties.IDLIST_Tags.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_IDLIST_ParamIDs_PROP;

		#region PROP: RT_IDLIST_ParamIDs

		public virtual string RT_IDLIST_ParamIDs
		{ 
			get { return RT_IDLIST_ParamIDs_PROP; }
			set
			{ 
				if (RT_IDLIST_ParamIDs_PROP == value)
					return;

				SchemaProperties.RT_IDLIST_ParamIDs.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string FQScriptName_PROP;

		#region PROP: FQScriptName

		public virtual string FQScriptName
		{ 
			get { return FQScriptName_PROP; }
			set
			{ 
				if (FQScriptName_PROP == value)
					return;

				SchemaProperties.FQScriptName.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_LIST_TagNames_PROP;

		#region PROP: RT_LIST_TagNames

		public virtual string RT_LIST_TagNames
		{ 
			get { return RT_LIST_TagNames_PROP; }
			set
			{ 
				if (RT_LIST_TagNames_PROP == value)
					return;

				SchemaProperties.RT_LIST_TagNames.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected ScriptType Type_PROP;

		#region PROP: Type

		public virtual ScriptType Type
		{ 
			get { return Type_PROP; }
			set
			{ 
				if (Type_PROP == value)
					return;

				// Type is registered in the schema as an int data property, while this C# property
				// exposes the ScriptType enum.
				SchemaProperties.Type.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_IDLIST_ScriptIDs_PROP;

		#region PROP: RT_IDLIST_ScriptIDs

		public virtual string RT_IDLIST_ScriptIDs
		{ 
			get { return RT_IDLIST_ScriptIDs_PROP; }
			set
			{ 
				if (RT_IDLIST_ScriptIDs_PROP == value)
					return;

				SchemaProperties.RT_IDLIST_ScriptIDs.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_ErrorMsg_PROP;

		#region PROP: RT_ErrorMsg

		public virtual string RT_ErrorMsg
		{ 
			get { return RT_ErrorMsg_PROP; }
			set
			{ 
				if (RT_ErrorMsg_PROP == value)
					return;

				SchemaProperties.RT_ErrorMsg.SetData(this, value);
			}
		}
		#endregion

		#endregion

		#region CLASS Navigator-PROPS

		#region NAV-R: MyScriptParameters

		public virtual IEnumerable<ScriptParameter> MyScriptParameters
		{
			get { return GetMyScriptParameters(); }
		}

		public virtual IEnumerable<ScriptParameter> GetMyScriptParameters()
		{
			// Follows the MyScriptParameters navigator and passes the result through
			// FilterGetMyScriptParameters. ScriptSequence overrides this method entirely, and
			// separately overrides the filter to sort by Order.
			IEnumerable<ScriptParameter> result = NavigateN<ScriptParameter>(
				ScriptParameter.Schema, SchemaProperties.MyScriptParameters);
			result = FilterGetMyScriptParameters(result);
			return result;
		}

		protected virtual IEnumerable<ScriptParameter> FilterGetMyScriptParameters(IEnumerable<ScriptParameter> result)
		{
			return result;
		}

		/// <summary>
		/// Add a ScriptParameter in the MyScriptParameters navigator property, and 
		/// sets at the same time the opposite navigator property MyScriptSpec of that ScriptParameter.
		/// </summary>
		/// <param name="toAdd">must be a member of the same Library as this ScriptSpec</param>
		public void More_MyScriptParameters(ScriptParameter toAdd)
		{
			AddToOpposite(toAdd, SchemaProperties.MyScriptParameters);
		}
		#endregion

		#endregion


		#region SchemaProperties

		public new class SchemaProperties : ScriptItem.SchemaProperties
		{
			// NAV-R-Properties
			public static SchemaNavRProperty MyScriptParameters;

			// data properties
			public static SchemaDataProperty IDLIST_Tags;
			public static SchemaDataProperty RT_IDLIST_ParamIDs;
			public static SchemaDataProperty FQScriptName;
			public static SchemaDataProperty RT_LIST_TagNames;
			public static SchemaDataProperty Type;
			public static SchemaDataProperty RT_IDLIST_ScriptIDs;
			public static SchemaDataProperty RT_ErrorMsg;
			public static SchemaDataProperty RT_HasError;
		}

		#endregion

		/// <summary>
		/// Finishing builds on ScriptItem.Schema, whose getter finishes the base chain first. Only
		/// then are the data and navigator properties of this level registered.
		/// </summary>
		static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
				RawSchema = new EntitySchema(typeof(ScriptSpec), null, "scriptspec", "ScriptSpec");

			if (partial == false && RawSchema.Partial)
			{
				EntitySchema schemaBase = RawSchema.FinishSchema(ScriptItem.Schema);

				// data properties
				SchemaProperties.IDLIST_Tags = schemaBase.AddDataProperty(typeof(string), "IDLIST_Tags");
				SchemaProperties.RT_IDLIST_ParamIDs = schemaBase.AddDataProperty(typeof(string), "RT_IDLIST_ParamIDs");
				SchemaProperties.FQScriptName = schemaBase.AddDataProperty(typeof(string), "FQScriptName");
				SchemaProperties.RT_LIST_TagNames = schemaBase.AddDataProperty(typeof(string), "RT_LIST_TagNames");
				SchemaProperties.Type = schemaBase.AddDataProperty(typeof(int), "Type");
				SchemaProperties.RT_IDLIST_ScriptIDs = schemaBase.AddDataProperty(typeof(string), "RT_IDLIST_ScriptIDs");
				SchemaProperties.RT_ErrorMsg = schemaBase.AddDataProperty(typeof(string), "RT_ErrorMsg");
				SchemaProperties.RT_HasError = schemaBase.AddDataProperty(typeof(bool), "RT_HasError");
				// RT_HasError has no backing field; these tags mark it virtual, runtime and
				// computed, and its value comes from the RT_HasError getter below.
				SchemaProperties.RT_HasError.SetTag(DYNTAGS.VIRTUAL, true);
				SchemaProperties.RT_HasError.SetTag(DYNTAGS.RUNTIME, true);
				SchemaProperties.RT_HasError.SetTag(DYNTAGS.COMPUTED, true);

				// NAV-R-Properties
				SchemaProperties.MyScriptParameters = schemaBase.AddNavRProperty("MyScriptParameters", ScriptParameter.RawSchema, "MyScriptSpec");
				}
		}

		static ScriptSpec()
		{
			InitializeSchema();
		}

		internal new static EntitySchema RawSchema { get; private set; }

		public static new EntitySchema Schema
		{
			get
			{
				InitializeSchema(partial:false);
				return RawSchema;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }

		#region COMPUTED Properties

		public override void SetComputedProps()
		{
			base.SetComputedProps();		// *** do not delete ***

			// A zombie entity only triggers a debug assertion and keeps whatever computed values
			// it already had, since nothing below runs for it.
			if (IsZombie())
			{
				Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
				return;						// ^^^^^
			}

			RT_OwnerName = ModelHelper.GetOwnerName(this);
			// Tag names are resolved through ModelHelper against this entity's context.
			RT_LIST_TagNames = ModelHelper.ToTagNames(this, GetContext());		// @see IIDListTags
			// Both ID lists are cleared here. A subclass that computes them must do so after
			// calling this method, as ScriptSequence does, or its values would be overwritten.
			RT_IDLIST_ScriptIDs = String.Empty;
			RT_IDLIST_ParamIDs = String.Empty;
		}

		public bool RT_HasError
		{
			// Derived from RT_ErrorMsg alone: null or "" gives false, and any other text, such as
			// "timeout", gives true.
			get { return String.IsNullOrEmpty(RT_ErrorMsg) == false; }
			set
			{
				// The value passed in is ignored apart from a debug assertion, so the flag changes
				// only when RT_ErrorMsg changes.
				Log.ASR.DbgAssertFormat("Don't set ScriptSpec.RT_HasError of {0} - read-only COMPUTED property!",	// ^^^^^
					ToStringD());
			}
		}

		#endregion

		#endregion
	}
	#endregion CLASS: ScriptSpec
}
