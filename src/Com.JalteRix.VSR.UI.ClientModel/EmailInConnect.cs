/*
 * Defines the EmailInConnect entity, an IHostConnect subtype with seven settings. Each setting is
 * held in a protected backing field and exposed through a property. The setter never writes that
 * field; it hands the new value to a static SchemaDataProperty handle. The static constructor
 * builds only a bare EntitySchema. Only the first read of Schema, while the schema still reports
 * Partial, links it to IHostConnect's schema, registers the seven properties and fills those
 * handles. A setter whose value differs from the current one therefore depends on that
 * registration having already run.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    // Entity class: EmailInConnect

    public class EmailInConnect : IHostConnect
    {
        #region basic constructor stuff - generated code

        /// <summary>
        /// Seeds the backing fields directly, bypassing the setters and SetData, so a new instance
        /// starts with empty strings rather than null, false flags and zero counts.
        /// </summary>
        public EmailInConnect()
        {
            this.RT_LicCount_PROP = 0;
            this.DoneFolder_PROP = "";
            this.DoneMarker_PROP = false;
            this.InFolder_PROP = "";
            this.InMarker_PROP = "";
            this.ActionFromSubject_PROP = false;
            this.IdleMinutes_PROP = 0;
        }

        /// <summary>
        /// Passed as the creation delegate to the EntitySchema constructor in InitializeSchema.
        /// </summary>
        internal static EmailInConnect CreateEntity() => new EmailInConnect();

        #endregion

        #region properties

        /// <summary>
        /// Hidden from debugger views so only the public property shows; protected so subclasses
        /// can read the raw value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int RT_LicCount_PROP;
        public int RT_LicCount
        {
            get { return RT_LicCount_PROP; }
            set
            {
                // Assigning the value already held returns before SetData. For example, setting 0
                // on a fresh instance makes no call at all.
                if (RT_LicCount_PROP == value)
                    return;

                // The value reaches the entity only through this handle.
                // SchemaProperties.RT_LicCount stays null until InitializeSchema has run its
                // registration branch.
                SchemaProperties.RT_LicCount.SetData(this, value);
            }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string DoneFolder_PROP;
        public string DoneFolder
        {
            get { return DoneFolder_PROP; }
            set
            {
                // String == compares by value, so equal text is skipped. Null and "" count as
                // different and still reach SetData.
                if (DoneFolder_PROP == value)
                    return;

                SchemaProperties.DoneFolder.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool DoneMarker_PROP;
        public bool DoneMarker
        {
            get { return DoneMarker_PROP; }
            set
            {
                if (DoneMarker_PROP == value)
                    return;

                SchemaProperties.DoneMarker.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string InFolder_PROP;
        public string InFolder
        {
            get { return InFolder_PROP; }
            set
            {
                if (InFolder_PROP == value)
                    return;

                SchemaProperties.InFolder.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string InMarker_PROP;
        public string InMarker
        {
            get { return InMarker_PROP; }
            set
            {
                if (InMarker_PROP == value)
                    return;

                SchemaProperties.InMarker.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ActionFromSubject_PROP;
        public bool ActionFromSubject
        {
            get { return ActionFromSubject_PROP; }
            set
            {
                if (ActionFromSubject_PROP == value)
                    return;

                SchemaProperties.ActionFromSubject.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int IdleMinutes_PROP;
        public int IdleMinutes
        {
            get { return IdleMinutes_PROP; }
            set
            {
                if (IdleMinutes_PROP == value)
                    return;

                SchemaProperties.IdleMinutes.SetData(this, value);
            }
        }

        #endregion

        #region schema - generated code

        /// <summary>
        /// With partial=true the method only ensures RawSchema exists. With partial=false it also
        /// completes the schema and registers the properties, storing each returned handle for the
        /// setters.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The null check makes every later call reuse the same EntitySchema instance.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(EmailInConnect), CreateEntity, "emailinconnect", "EmailInConnect");

            // Registration runs only for a full build while RawSchema still reports Partial; the
            // static constructor's partial call never reaches it.
            if (!partial && RawSchema.Partial)
            {
                // Reading IHostConnect.Schema supplies the parent's schema as the base that this
                // class's properties are added to.
                var baseSchema = RawSchema.FinishSchema(IHostConnect.Schema);

                // Each call pairs a CLR type with a property name. The handle it returns is what
                // the matching setter calls SetData on.
                SchemaProperties.RT_LicCount = baseSchema.AddDataProperty(typeof(int), "RT_LicCount");
                SchemaProperties.DoneFolder = baseSchema.AddDataProperty(typeof(string), "DoneFolder");
                SchemaProperties.DoneMarker = baseSchema.AddDataProperty(typeof(bool), "DoneMarker");
                SchemaProperties.InFolder = baseSchema.AddDataProperty(typeof(string), "InFolder");
                SchemaProperties.InMarker = baseSchema.AddDataProperty(typeof(string), "InMarker");
                SchemaProperties.ActionFromSubject = baseSchema.AddDataProperty(typeof(bool), "ActionFromSubject");
                SchemaProperties.IdleMinutes = baseSchema.AddDataProperty(typeof(int), "IdleMinutes");
            }
        }

        /// <summary>
        /// Does only the partial step, deferring the base link and property registration until
        /// Schema is first read.
        /// </summary>
        static EmailInConnect() => InitializeSchema(true);

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Hides the inherited static Schema. Every read first attempts completion, so a caller
        /// gets the schema after the registration branch has had its chance to run.
        /// </summary>
        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);

                return RawSchema;
            }
        }

        /// <summary>
        /// The override lets a reference typed as the base reach this class's schema, and going
        /// through Schema also triggers its completion.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema => Schema;

        /// <summary>
        /// Declared new, so it is used only when the reference's static type is EmailInConnect; a
        /// base-typed reference gets the base member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema => Schema;

        /// <summary>
        /// Declared new to hide the base nested class while inheriting its static handles. These
        /// seven fields are assigned only in the registration branch above.
        /// </summary>
        new public class SchemaProperties : IHostConnect.SchemaProperties
        {
            public static SchemaDataProperty RT_LicCount;
            public static SchemaDataProperty DoneFolder;
            public static SchemaDataProperty DoneMarker;
            public static SchemaDataProperty InFolder;
            public static SchemaDataProperty InMarker;
            public static SchemaDataProperty ActionFromSubject;
            public static SchemaDataProperty IdleMinutes;
        }

        #endregion
    }
}
