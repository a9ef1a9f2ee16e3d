/*
 * A selectable choice entity holds a name, a content separator, a built-in flag and source info,
 * and links to ActionContext entities. Each data property reads its protected field and writes
 * only through its schema property, skipping unchanged values. Its ISelection display value is the
 * choice name itself. The static constructor creates a raw schema with CreateEntity as its
 * factory. The first Schema read finishes it on ISelection.Schema and registers the four data
 * properties and the ActionContext navigator.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelFramework;

namespace Com.JalteRix.VSR.Base.ModelData
{
	#region CLASS: SelectionChoice
	public class SelectionChoice : ISelection
	{
		#region INSTANTIATION

		/// <summary>
		/// Strings start empty and RT_IsBuiltIn starts false, so a new choice has defined values
		/// before any schema data is set.
		/// </summary>
		public SelectionChoice()
		{
			ChoiceName_PROP = "";
			ContentSeparator_PROP = "";
			RT_IsBuiltIn_PROP = false;
			RT_SourceInfo_PROP = "";
		}

		/// <summary>
		/// This factory is handed to the EntitySchema constructor in InitializeSchema.
		/// </summary>
		internal static SelectionChoice CreateEntity() { return new SelectionChoice(); }

		#endregion

		#region CLASS MEMBERS

		#region CLASS Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string ChoiceName_PROP;

		#region PROP: ChoiceName

		public virtual string ChoiceName
		{ 
			get { return ChoiceName_PROP; }
			set
			{ 
				// An equal value returns early; otherwise the change goes through SetData, not
				// through the backing field.
				if (ChoiceName_PROP == value)
					return;

				SchemaProperties.ChoiceName.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string ContentSeparator_PROP;

		#region PROP: ContentSeparator

		public virtual string ContentSeparator
		{ 
			get { return ContentSeparator_PROP; }
			set
			{ 
				if (ContentSeparator_PROP == value)
					return;

				SchemaProperties.ContentSeparator.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool RT_IsBuiltIn_PROP;

		#region PROP: RT_IsBuiltIn

		public virtual bool RT_IsBuiltIn
		{ 
			get { return RT_IsBuiltIn_PROP; }
			set
			{ 
				if (RT_IsBuiltIn_PROP == value)
					return;

				SchemaProperties.RT_IsBuiltIn.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_SourceInfo_PROP;

		#region PROP: RT_SourceInfo

		public virtual string RT_SourceInfo
		{ 
			get { return RT_SourceInfo_PROP; }
			set
			{ 
				if (RT_SourceInfo_PROP == value)
					return;

				SchemaProperties.RT_SourceInfo.SetData(this, value);
			}
		}
		#endregion

		#endregion

		#region CLASS Navigator-PROPS

		#region NAV-R: MyActionContexts

		public virtual IEnumerable<ActionContext> MyActionContexts
		{
			get { return GetMyActionContexts(); }
		}

		public virtual IEnumerable<ActionContext> GetMyActionContexts()
		{
			// Follows the MyActionContexts navigator and passes the result through the filter
			// hook, which returns it unchanged unless a subclass overrides it.
			IEnumerable<ActionContext> result = NavigateN<ActionContext>(
				ActionContext.Schema, SchemaProperties.MyActionContexts);
			result = FilterGetMyActionContexts(result);
			return result;
		}

		protected virtual IEnumerable<ActionContext> FilterGetMyActionContexts(IEnumerable<ActionContext> result)
		{
			return result;
		}

		/// <summary>
		/// Add a ActionContext in the MyActionContexts navigator property, and 
		/// sets at the same time the opposite navigator property MySelectionChoice of that ActionContext.
		/// </summary>
		/// <param name="toAdd">must be a member of the same Library as this SelectionChoice</param>
		public void More_MyActionContexts(ActionContext toAdd)
		{
			AddToOpposite(toAdd, SchemaProperties.MyActionContexts);
		}
		#endregion

		#endregion


		#region SchemaProperties

		public new class SchemaProperties : ISelection.SchemaProperties
		{
			// NAV-R-Properties
			public static SchemaNavRProperty MyActionContexts;

			// data properties
			public static SchemaDataProperty ChoiceName;
			public static SchemaDataProperty ContentSeparator;
			public static SchemaDataProperty RT_IsBuiltIn;
			public static SchemaDataProperty RT_SourceInfo;
		}

		#endregion

		/// <summary>
		/// With partial true, from the static constructor, this only creates RawSchema. With
		/// partial false, from the Schema getter, it finishes the schema while it is still partial,
		/// building on ISelection.Schema so the base schema is complete first.
		/// </summary>
		static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
				RawSchema = new EntitySchema(typeof(SelectionChoice), CreateEntity, "selectionchoice", "SelectionChoice");

			if (partial == false && RawSchema.Partial)
			{
				EntitySchema schemaBase = RawSchema.FinishSchema(ISelection.Schema);

				// data properties
				SchemaProperties.ChoiceName = schemaBase.AddDataProperty(typeof(string), "ChoiceName");
				SchemaProperties.ContentSeparator = schemaBase.AddDataProperty(typeof(string), "ContentSeparator");
				SchemaProperties.RT_IsBuiltIn = schemaBase.AddDataProperty(typeof(bool), "RT_IsBuiltIn");
				SchemaProperties.RT_SourceInfo = schemaBase.AddDataProperty(typeof(string), "RT_SourceInfo");

				// NAV-R-Properties
				SchemaProperties.MyActionContexts = schemaBase.AddNavRProperty("MyActionContexts", ActionContext.RawSchema, "MySelectionChoice");
				}
		}

		static SelectionChoice()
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
		// @see also ISelection
		public override string RT_DisplayValue
		{
			// Reads the backing field directly, so the display value equals ChoiceName; a choice
			// whose name was never set shows the empty string from the constructor.
			get { return ChoiceName_PROP; }
		}
		#endregion

		#endregion
	}
	#endregion CLASS: SelectionChoice
}
