/*
 * A selection entity stores its keys and its display texts as two string properties and turns the
 * display text into a short one-line value for ISelection. Writes go through the schema
 * properties. The static constructor creates the schema, and the first Schema read finishes it on
 * top of ISelection.Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelFramework;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.Base.ModelData
{
	#region CLASS: SelectionList
	public class SelectionList : ISelection
	{
		#region INSTANTIATION

		public SelectionList()
		{
			// Both start empty, so RT_DisplayValue and the setters' comparisons never see null on
			// a new list.
			Keys_PROP = "";
			Displays_PROP = "";
		}

		internal static SelectionList CreateEntity() { return new SelectionList(); }

		#endregion

		#region CLASS MEMBERS

		#region CLASS Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string Keys_PROP;

		#region PROP: Keys

		public virtual string Keys
		{ 
			get { return Keys_PROP; }
			set
			{ 
				if (Keys_PROP == value)
					return;

				SchemaProperties.Keys.SetData(this, value);
			}
		}
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string Displays_PROP;

		#region PROP: Displays

		public virtual string Displays
		{ 
			get { return Displays_PROP; }
			set
			{ 
				if (Displays_PROP == value)
					return;

				SchemaProperties.Displays.SetData(this, value);
			}
		}
		#endregion

		#endregion


		#region SchemaProperties

		public new class SchemaProperties : ISelection.SchemaProperties
		{
			// data properties
			public static SchemaDataProperty Keys;
			public static SchemaDataProperty Displays;
		}

		#endregion

		static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
				RawSchema = new EntitySchema(typeof(SelectionList), CreateEntity, "selectionlist", "SelectionList");

			if (partial == false && RawSchema.Partial)
			{
				EntitySchema schemaBase = RawSchema.FinishSchema(ISelection.Schema);

				// data properties
				SchemaProperties.Keys = schemaBase.AddDataProperty(typeof(string), "Keys");
				SchemaProperties.Displays = schemaBase.AddDataProperty(typeof(string), "Displays");
				}
		}

		static SelectionList()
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

		public override string RT_DisplayValue
		{
			get 
			{ 
				// Truncation runs before line breaks are replaced, so the limit of 30 applies to
				// the raw Displays text; each line break in the shortened text is then replaced by
				// ", ".
				string truncated = StrHelper.Truncate(Displays_PROP, 30, "...", 3);
				string formatted = StrHelper.RemoveLinebreaks(truncated, ", ");
				return formatted; 
			}
		}
		#endregion

		#endregion
	}
	#endregion CLASS: SelectionList
}
