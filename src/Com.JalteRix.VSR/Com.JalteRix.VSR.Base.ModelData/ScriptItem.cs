/*
 * Base entity for script items. It exposes the action items that link back to it through
 * RT_MyScript and builds its schema in the same two passes as the other entities. Unlike them, it
 * passes null as the factory and declares no CreateEntity.
 */
namespace Com.JalteRix.VSR.Base.ModelData 
{
using System.Collections.Generic;
using System.Diagnostics;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;



public class ScriptItem : BaseOwnedEntity {
	public new class SchemaProperties : BaseOwnedEntity.SchemaProperties {
		public static SchemaNavRProperty RT_MyActions;
	}

	public ScriptItem() : base() {

	}
	/// <summary>
	/// NavigateN collects the actions whose RT_MyScript refers to this item. FilterGetRT_MyActions
	/// returns them unchanged unless a subclass overrides it.
	/// </summary>
	public virtual IEnumerable<ActionContextItem> GetRT_MyActions() {
		IEnumerable<ActionContextItem> result = NavigateN<ActionContextItem>( ActionContextItem.Schema, SchemaProperties.RT_MyActions );
		result = FilterGetRT_MyActions(result); 
		return result;	
	}
	protected virtual IEnumerable<ActionContextItem> FilterGetRT_MyActions(IEnumerable<ActionContextItem> result) { return result; }
	public virtual IEnumerable<ActionContextItem> RT_MyActions { get { return GetRT_MyActions(); } }
	/// <summary>
	/// The link is stored on the ActionContextItem side, so adding goes through AddToOpposite.
	/// </summary>
	public void More_RT_MyActions(ActionContextItem toAdd) {
		AddToOpposite(toAdd, SchemaProperties.RT_MyActions);
	}

	private static void InitializeSchema(bool partial = true) {
		if (RawSchema == null) { // init static schema
			// Null where the other entities pass a CreateEntity factory.
			RawSchema = new EntitySchema(typeof(ScriptItem), null, "scriptitem", "ScriptItem"); // partial schema 
		}
            if (!partial && RawSchema.Partial) { // 2nd pass over all-loaded classes: (RawSchema != null && Schema.Partial)
			EntitySchema schema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
			SchemaProperties.RT_MyActions = schema.AddNavRProperty("RT_MyActions", ActionContextItem.RawSchema, "RT_MyScript");
		}
	}

	static ScriptItem () { 
		InitializeSchema();
	}

	internal new static EntitySchema RawSchema {get; private set;}
	public new static EntitySchema Schema {
		get {
			InitializeSchema(false);
			return RawSchema;
		}
	}


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema  StaticSchema { get { return Schema; } }
}}
