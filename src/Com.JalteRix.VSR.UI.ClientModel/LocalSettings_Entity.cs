/*
 * Defines an entity type with one string property, SRInstanceName, and builds its schema in two
 * stages. The static constructor only creates an unfinished EntitySchema. The first read of
 * Schema, VirtualSchema or StaticSchema finishes that schema against BaseEntity.Schema and
 * registers SRInstanceName as a data property, keeping the handle in SchemaProperties. The setter
 * sends changes through that handle, so the schema must be finished before a changed value is set.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'localsettings'</para>
    ///<para>Class 'LocalSettings' schema definition</para>
    ///</summary>
    public class LocalSettings : BaseEntity
    {

        /////////////////////////////////////////////
        // Property Definitions
        /////////////////////////////////////////////
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SRInstanceName_PROP;

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public LocalSettings()
        {
            // Starts the value at the empty string, so reading SRInstanceName on a new instance
            // returns "" rather than null.
            SRInstanceName_PROP = "";
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static LocalSettings CreateEntity()
        {
            return new LocalSettings();
        }

        /////////////////////////////////////////////
        // Non-association properties

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string SRInstanceName
        {
            get
            {
                return SRInstanceName_PROP;
            }
            set
            {
                // String equality compares text, so setting "" on a new instance returns here with
                // no SetData call. Setting null differs from "" and goes on.
                if (SRInstanceName_PROP == value)
                {
                    return;
                }
                // The setter never writes SRInstanceName_PROP itself; the value goes to SetData on
                // the schema property. That property stays null until Schema has been read once.
                SchemaProperties.SRInstanceName.SetData(this, value);

            }
        } //-- string


        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // Builds only the unfinished schema object; the null check keeps one instance per type
            // across repeated calls.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(LocalSettings), CreateEntity, "localsettings", "LocalSettings");
            }
            // Finishing runs only when the caller passes partial as false and while RawSchema
            // still reports Partial.
            if (!partial && RawSchema.Partial)
            {
                SchemaProperties.SRInstanceName = RawSchema.FinishSchema(BaseEntity.Schema).
                  AddDataProperty(typeof(string), "SRInstanceName");

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static LocalSettings()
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
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            /////////////////////////////////////////////
            // Schema Properties
            public static SchemaDataProperty SRInstanceName;

        }
        //-- SchemaProperties


    } //-- LocalSettings


} //-- namespace
