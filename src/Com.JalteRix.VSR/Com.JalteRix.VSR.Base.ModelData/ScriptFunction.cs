/*
 * Models a script reference that points to a parent script by ParentScript_ID. It exposes the
 * parent's fully qualified name as RT_ParentFQ, which is derived on each read rather than stored.
 * The schema is built in two passes as in the other entities: the static constructor creates it
 * partially, and the first read of Schema finishes it against ScriptRef.Schema.
 */
namespace Com.JalteRix.VSR.Base.ModelData 
{
using System;
using System.Diagnostics;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;


public class ScriptFunction : ScriptRef {
	public new class SchemaProperties : ScriptRef.SchemaProperties {
		public static SchemaDataProperty RT_ParentFQ;

		public static SchemaNavLProperty ParentScript;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected Int64 ParentScript_ID_PROP;

	public ScriptFunction() : base() {
		ParentScript_ID_PROP = 0;
	}
	internal new static ScriptFunction CreateEntity() { return new ScriptFunction(); }
	private static void InitializeSchema(bool partial = true) {
		if (RawSchema == null) { // init static schema
			RawSchema = new EntitySchema(typeof(ScriptFunction), CreateEntity, "scriptfunction", "ScriptFunction"); // partial schema 
		}
            if (!partial && RawSchema.Partial) { // 2nd pass over all-loaded classes: (RawSchema != null && Schema.Partial)
			EntitySchema schema = RawSchema.FinishSchema(ScriptRef.Schema);
			SchemaProperties.RT_ParentFQ = schema.AddDataProperty(typeof(string), "RT_ParentFQ");
			// RT_ParentFQ has no backing field, because the getter below derives it. It is
			// registered with the virtual, runtime and computed tags.
			SchemaProperties.RT_ParentFQ.SetTag(DYNTAGS.VIRTUAL,true);
			SchemaProperties.RT_ParentFQ.SetTag(DYNTAGS.RUNTIME,true);
			SchemaProperties.RT_ParentFQ.SetTag(DYNTAGS.COMPUTED,true);
			// The target schema is ScriptRef, so a parent can be any ScriptRef, including another
			// ScriptFunction.
			SchemaProperties.ParentScript = schema.AddNavLProperty("ParentScript", ScriptRef.RawSchema, "ParentScript_ID_PROP");
		}
	}

	static ScriptFunction () { 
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


	public virtual ScriptRef GetParentScript() {
		ScriptRef result = Navigate1<ScriptRef>( ScriptRef.Schema, SchemaProperties.ParentScript );
		result = FilterGetParentScript(result); 
		return result;	
	}
	protected virtual ScriptRef FilterGetParentScript(ScriptRef result) { return result; }
	public virtual ScriptRef ParentScript {
		get {
			return GetParentScript();
		}
		set {
			SetParentScript( value );
		}
	}
	public virtual void SetParentScript(ScriptRef value) {
		// A null parent stores 0. ParentScript then navigates from that ID on the next read.
		ParentScript_ID = (value == null) ? (Int64)0 : ((ScriptRef)value).ID;
	}

	public virtual Int64 ParentScript_ID {
		get {
			return ParentScript_ID_PROP;
		}
		set {
			// Written as a data property because the link's storage is ParentScript_ID_PROP.
			if ( ParentScript_ID_PROP == value ) return;
			((SchemaDataProperty)SchemaProperties.ParentScript).SetData( this, value );
		}
	}

    /// <summary>
    /// Navigates on every read and returns "" when no parent resolves, for example when the ID is
    /// 0. The setter discards its value and only raises a debug assertion.
    /// </summary>
    public string RT_ParentFQ {
        get {
            ScriptRef parentScriptRef = this.ParentScript;
            return parentScriptRef == null ? "" : parentScriptRef.FQScriptName;
        }
        set {
            Log.ASR.DbgAssertFormat("Don't set ScriptFunction.RT_ParentFQ of {0} - read-only COMPUTED property!", this.ToStringD());
        }
    }
}}
