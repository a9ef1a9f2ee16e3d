namespace Com.JalteRix.VSR.Base.ModelData
{
	// Automatically generated class, do not edit!

using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;


public class Role : BaseEntity
{
// ======== Constructors ==============
    public Role()
    {
        ActionOperator_PROP = false;
        ActionEditor_PROP = false;
        CredsEditor_PROP = false;
        LicEditor_PROP = false;
        RoleEditor_PROP = false;
        ScriptEditor_PROP = false;
        TagEditor_PROP = false;
        TargetEditor_PROP = false;
        ConnectEditor_PROP = false;
        SelectionEditor_PROP = false;
    }


// ======== Factory method ==============
    internal static Role CreateEntity()
        { return new Role(); }


// ======== Properties ==============
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean ActionOperator_PROP;
    public virtual System.Boolean ActionOperator
    {
        get { return this.ActionOperator_PROP; }
        set { if (ActionOperator_PROP == value) return;
              SchemaProperties.ActionOperator.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean ActionEditor_PROP;
    public virtual System.Boolean ActionEditor
    {
        get { return this.ActionEditor_PROP; }
        set { if (ActionEditor_PROP == value) return;
              SchemaProperties.ActionEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean CredsEditor_PROP;
    public virtual System.Boolean CredsEditor
    {
        get { return this.CredsEditor_PROP; }
        set { if (CredsEditor_PROP == value) return;
              SchemaProperties.CredsEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean LicEditor_PROP;
    public virtual System.Boolean LicEditor
    {
        get { return this.LicEditor_PROP; }
        set { if (LicEditor_PROP == value) return;
              SchemaProperties.LicEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean RoleEditor_PROP;
    public virtual System.Boolean RoleEditor
    {
        get { return this.RoleEditor_PROP; }
        set { if (RoleEditor_PROP == value) return;
              SchemaProperties.RoleEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean ScriptEditor_PROP;
    public virtual System.Boolean ScriptEditor
    {
        get { return this.ScriptEditor_PROP; }
        set { if (ScriptEditor_PROP == value) return;
              SchemaProperties.ScriptEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean TagEditor_PROP;
    public virtual System.Boolean TagEditor
    {
        get { return this.TagEditor_PROP; }
        set { if (TagEditor_PROP == value) return;
              SchemaProperties.TagEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean TargetEditor_PROP;
    public virtual System.Boolean TargetEditor
    {
        get { return this.TargetEditor_PROP; }
        set { if (TargetEditor_PROP == value) return;
              SchemaProperties.TargetEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean ConnectEditor_PROP;
    public virtual System.Boolean ConnectEditor
    {
        get { return this.ConnectEditor_PROP; }
        set { if (ConnectEditor_PROP == value) return;
              SchemaProperties.ConnectEditor.SetData(this, value);}
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.Boolean SelectionEditor_PROP;
    public virtual System.Boolean SelectionEditor
    {
        get { return this.SelectionEditor_PROP; }
        set { if (SelectionEditor_PROP == value) return;
              SchemaProperties.SelectionEditor.SetData(this, value);}
    }

    public virtual IEnumerable<RoleAssignment> RoleAssignments
        { get { return GetRoleAssignments(); } }

    public virtual IEnumerable<RoleAssignment> GetRoleAssignments()
    {
        IEnumerable<RoleAssignment> rawResult = NavigateN<RoleAssignment>(RoleAssignment.Schema,SchemaProperties.RoleAssignments);
        IEnumerable<RoleAssignment> result = FilterGetRoleAssignments(rawResult);
        return result;
    }

    protected virtual IEnumerable<RoleAssignment> FilterGetRoleAssignments(IEnumerable<RoleAssignment> result)
        { return result; }

    public void More_RoleAssignments(RoleAssignment toAdd)
    {
        base.AddToOpposite(toAdd, SchemaProperties.RoleAssignments);
    }


// ======== Schema management ==============
    private static void InitializeSchema(bool partial = true)
    {
        if (RawSchema == null)
            RawSchema = new EntitySchema(typeof(Role), CreateEntity, "role", "Role");

        if (partial || !RawSchema.Partial)
            return;

        EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
        SchemaProperties.ActionOperator = schema.AddDataProperty(typeof(System.Boolean), "ActionOperator");
        SchemaProperties.ActionEditor = schema.AddDataProperty(typeof(System.Boolean), "ActionEditor");
        SchemaProperties.CredsEditor = schema.AddDataProperty(typeof(System.Boolean), "CredsEditor");
        SchemaProperties.LicEditor = schema.AddDataProperty(typeof(System.Boolean), "LicEditor");
        SchemaProperties.RoleEditor = schema.AddDataProperty(typeof(System.Boolean), "RoleEditor");
        SchemaProperties.ScriptEditor = schema.AddDataProperty(typeof(System.Boolean), "ScriptEditor");
        SchemaProperties.TagEditor = schema.AddDataProperty(typeof(System.Boolean), "TagEditor");
        SchemaProperties.TargetEditor = schema.AddDataProperty(typeof(System.Boolean), "TargetEditor");
        SchemaProperties.ConnectEditor = schema.AddDataProperty(typeof(System.Boolean), "ConnectEditor");
        SchemaProperties.SelectionEditor = schema.AddDataProperty(typeof(System.Boolean), "SelectionEditor");
        SchemaProperties.RoleAssignments = schema.AddNavRProperty("RoleAssignments", RoleAssignment.RawSchema, "Role");
    }

    static Role()
    {
        InitializeSchema();
    }

    // ---- Static IEntityFactory pattern ----
    internal static EntitySchema RawSchema { get; private set; }
    public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }

    // ---- IEntityFactory pattern ----
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema { get { return Schema; } }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema { get { return Schema; } }

    public new class SchemaProperties : BaseEntity.SchemaProperties
    {
        public static SchemaDataProperty ActionOperator;
        public static SchemaDataProperty ActionEditor;
        public static SchemaDataProperty CredsEditor;
        public static SchemaDataProperty LicEditor;
        public static SchemaDataProperty RoleEditor;
        public static SchemaDataProperty ScriptEditor;
        public static SchemaDataProperty TagEditor;
        public static SchemaDataProperty TargetEditor;
        public static SchemaDataProperty ConnectEditor;
        public static SchemaDataProperty SelectionEditor;
        public static SchemaNavRProperty RoleAssignments;
    }
}
}
