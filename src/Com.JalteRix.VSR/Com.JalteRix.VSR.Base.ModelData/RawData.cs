namespace Com.JalteRix.VSR.Base.ModelData
{
	// Automatically generated class, do not edit!

using System;
using System.Security.Permissions;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;


public class RawData : BaseEntity
{
// ======== Constructors ==============
    public RawData()
    {
        Data_PROP = "";
    }


// ======== Factory method ==============
    internal static RawData CreateEntity()
        { return new RawData(); }


// ======== Properties ==============
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected System.String Data_PROP;
    public virtual System.String Data
    {
        get { return this.Data_PROP; }
        set { if (Data_PROP == value) return;
              SchemaProperties.Data.SetData(this, value);}
    }


// ======== Schema management ==============
    private static void InitializeSchema(bool partial = true)
    {
        if (RawSchema == null)
            RawSchema = new EntitySchema(typeof(RawData), CreateEntity, "rawdata", "RawData");

        if (partial || !RawSchema.Partial)
            return;

        EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
        SchemaProperties.Data = schema.AddDataProperty(typeof(System.String), "Data");
    }

    static RawData()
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
        public static SchemaDataProperty Data;
    }
}
}
