namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'paramproxy'</para>
    ///<para>Class 'ParamProxy' schema definition</para>
    ///</summary>
    public class ParamProxy : Proxy
    {

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public ParamProxy()
        {
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static ParamProxy CreateEntity()
        {
            // Handed to the EntitySchema constructor below as its creation callback.
            return new ParamProxy();
        }


        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The static constructor reaches only this step, so Proxy.Schema is not read during
            // type initialization.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParamProxy), CreateEntity, "paramproxy", "ParamProxy");
            }
            if (!partial && RawSchema.Partial)
            {
                // No properties of its own are added here; completing the schema only links it to
                // Proxy.Schema, on the first read of Schema.
                EntitySchema schema = RawSchema.FinishSchema(Proxy.Schema);

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static ParamProxy()
        {
            InitializeSchema();
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                // Resolves through Schema, so a first access here completes the schema.
                return Schema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public new class SchemaProperties : Proxy.SchemaProperties
        {
        }
        //-- SchemaProperties


    } //-- ParamProxy


} //-- namespace
