namespace Com.JalteRix.VSR.UI.ClientModel
{
	using System;
	using System.Linq;

	using Com.JalteRix.Util.Entities.Framework;

	/// <summary>
	/// Data entity that represents a row from the 'DecodedSchedule' stable within the database, as well
	/// as various data entities that can be merged with it. Instance properties within represent
	/// individual database columns.
	/// </summary>
	public class DecodedSchedule : BaseEntity
	{
		/// <summary>
		/// Value of the 'Active' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected bool Active_PROP;

		/// <summary>
		/// Value of the 'SchedString' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string SchedString_PROP;

		/// <summary>
		/// Value of the 'SchedError' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string SchedError_PROP;

		/// <summary>
		/// Value of the 'SchedErrorPart' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string SchedErrorPart_PROP;

		/// <summary>
        ///     Value of the 'SchedMode' virtual property. Allows storage of values without actually creating a
        ///     physical field for them to be stored within.
        ///     Consider this property read-only as the entity will modify it only using internal methods.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected ScheduleMode SchedMode_PROP;

		/// <summary>
		/// Value of the 'NMinutes' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int NMinutes_PROP;

		/// <summary>
		/// Value of the 'NExceptHours' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int NExceptHours_PROP;

		/// <summary>
		/// Value of the 'NExceptHour' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int NExceptHour_PROP;

		/// <summary>
		/// Value of the 'LIST_MDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_MDays_PROP;

		/// <summary>
		/// Value of the 'LIST_AtHours' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_AtHours_PROP;

		/// <summary>
		/// Value of the 'LIST_AtMinutes' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_AtMinutes_PROP;

		/// <summary>
		/// Value of the 'LIST_WDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_WDays_PROP;

		/// <summary>
		/// Value of the 'LIST_MWeeks' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_MWeeks_PROP;

		/// <summary>
		/// Value of the 'LIST_YMonths' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string LIST_YMonths_PROP;

		/// <summary>
		/// Value of the 'allMWeeks' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected bool allMWeeks_PROP;

		/// <summary>
		/// Value of the 'allWDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected bool allWDays_PROP;

		/// <summary>
		/// Value of the 'allYMonths' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected bool allYMonths_PROP;

		/// <summary>
		/// Value of the 'IsOnceMode' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected bool IsOnceMode_PROP;

		/// <summary>
		/// Instantiates a brank 'DecodedSchedule' entity
		/// </summary>
		public DecodedSchedule() : base()
		{
			// The fields are written directly, not through the setters, so construction makes no
			// SetData call. It therefore works before SchemaProperties has been filled.
			this.Active_PROP = false;
			// Strings start as "" rather than null, so a fresh entity never returns null from
			// these getters, and assigning "" to it is a no-op.
			this.SchedString_PROP = "";
			this.SchedError_PROP = "";
			this.SchedErrorPart_PROP = "";
            // The starting mode is set explicitly instead of relying on default(ScheduleMode).
            this.SchedMode_PROP = ScheduleMode.modeDaily;
			this.NMinutes_PROP = 0;
			this.NExceptHours_PROP = 0;
			this.NExceptHour_PROP = 0;
			// An empty list is held as "". The setter compares whole strings, so "" and null count
			// as different values.
			this.LIST_MDays_PROP = "";
			this.LIST_AtHours_PROP = "";
			this.LIST_AtMinutes_PROP = "";
			this.LIST_WDays_PROP = "";
			this.LIST_MWeeks_PROP = "";
			this.LIST_YMonths_PROP = "";
			this.allMWeeks_PROP = false;
			this.allWDays_PROP = false;
			this.allYMonths_PROP = false;
			this.IsOnceMode_PROP = false;

		}

		/// <summary>
		/// Entity instance constructor (internal for invocation by the EntitySchema delegate)
		/// </summary>
		internal static new DecodedSchedule CreateEntity()
        {
            // This is handed to EntitySchema as the factory. It is static and declared new, so a
            // call made through BaseEntity.CreateEntity does not reach it.
            return new DecodedSchedule();
        }
		
		/// <summary>
		/// Gets or sets the value of the 'Active' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of Active. 
 		/// </summary>	
        public bool Active
		{
			get
			{				
				return this.Active_PROP;
			}
			set
			{				
				if (this.Active_PROP == value) return;
				// Comparing first means that assigning the current value never calls SetData. The
				// setter never writes Active_PROP itself, so the getter shows a new value only if
				// SetData puts it there.
				SchemaProperties.Active.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'SchedString' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of SchedString. 
 		/// </summary>	
        public string SchedString
		{
			get
			{				
				return this.SchedString_PROP;
			}
			set
			{				
				// String == compares contents, so an equal string skips SetData. Setting null on a
				// fresh entity does call SetData, because null is not equal to "".
				if (this.SchedString_PROP == value) return;
				SchemaProperties.SchedString.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'SchedError' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of SchedError. 
 		/// </summary>	
        public string SchedError
		{
			get
			{				
				return this.SchedError_PROP;
			}
			set
			{				
				if (this.SchedError_PROP == value) return;
				SchemaProperties.SchedError.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'SchedErrorPart' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of SchedErrorPart. 
 		/// </summary>	
        public string SchedErrorPart
		{
			get
			{				
				return this.SchedErrorPart_PROP;
			}
			set
			{				
				if (this.SchedErrorPart_PROP == value) return;
				// SchedErrorPart is set independently of SchedError. Clearing one leaves the other
				// as it was.
				SchemaProperties.SchedErrorPart.SetData(this, value);
			}
		}
		
		/// <summary>
        ///     Gets or sets the value of the 'SchedMode' virtual property. Allows storage of values without actually creating a
        ///     physical field for them to be stored within.        ///
        ///     Value of SchedMode.
        /// </summary>	
        public ScheduleMode SchedMode
		{
			get
			{				
				return this.SchedMode_PROP;
			}
			set
			{				
				// Enum == compares the underlying values, so only a different mode reaches
				// SetData.
				if (this.SchedMode_PROP == value) return;
				SchemaProperties.SchedMode.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'NMinutes' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of NMinutes. 
 		/// </summary>	
        public int NMinutes
		{
			get
			{				
				return this.NMinutes_PROP;
			}
			set
			{				
				// The value is taken as given; the setter checks no range and no sign before
				// handing it to SetData.
				if (this.NMinutes_PROP == value) return;
				SchemaProperties.NMinutes.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'NExceptHours' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of NExceptHours. 
 		/// </summary>	
        public int NExceptHours
		{
			get
			{				
				return this.NExceptHours_PROP;
			}
			set
			{				
				if (this.NExceptHours_PROP == value) return;
				SchemaProperties.NExceptHours.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'NExceptHour' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of NExceptHour. 
 		/// </summary>	
        public int NExceptHour
		{
			get
			{				
				return this.NExceptHour_PROP;
			}
			set
			{				
				// NExceptHour and NExceptHours are separate columns with separate schema
				// properties. Setting one never changes the other.
				if (this.NExceptHour_PROP == value) return;
				SchemaProperties.NExceptHour.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_MDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_MDays. 
 		/// </summary>	
        public string LIST_MDays
		{
			get
			{				
				return this.LIST_MDays_PROP;
			}
			set
			{				
				// The list is compared as one string, so "1,15" and "15,1" count as different, and
				// reordering the same days calls SetData.
				if (this.LIST_MDays_PROP == value) return;
				SchemaProperties.LIST_MDays.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_AtHours' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_AtHours. 
 		/// </summary>	
        public string LIST_AtHours
		{
			get
			{				
				return this.LIST_AtHours_PROP;
			}
			set
			{				
				// As with the other list columns, the whole string is compared. Any change in
				// order, spacing or separators counts as a new value.
				if (this.LIST_AtHours_PROP == value) return;
				SchemaProperties.LIST_AtHours.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_AtMinutes' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_AtMinutes. 
 		/// </summary>	
        public string LIST_AtMinutes
		{
			get
			{				
				return this.LIST_AtMinutes_PROP;
			}
			set
			{				
				if (this.LIST_AtMinutes_PROP == value) return;
				SchemaProperties.LIST_AtMinutes.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_WDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_WDays. 
 		/// </summary>	
        public string LIST_WDays
		{
			get
			{				
				return this.LIST_WDays_PROP;
			}
			set
			{				
				// The weekday list and allWDays are independent fields. Nothing in this class
				// updates one when the other is set.
				if (this.LIST_WDays_PROP == value) return;
				SchemaProperties.LIST_WDays.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_MWeeks' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_MWeeks. 
 		/// </summary>	
        public string LIST_MWeeks
		{
			get
			{				
				return this.LIST_MWeeks_PROP;
			}
			set
			{				
				// LIST_MWeeks and allMWeeks are stored separately. A caller that sets one is
				// responsible for the other if they must agree.
				if (this.LIST_MWeeks_PROP == value) return;
				SchemaProperties.LIST_MWeeks.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'LIST_YMonths' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of LIST_YMonths. 
 		/// </summary>	
        public string LIST_YMonths
		{
			get
			{				
				return this.LIST_YMonths_PROP;
			}
			set
			{				
				// LIST_YMonths and allYMonths are not linked here. Setting either leaves the other
				// unchanged.
				if (this.LIST_YMonths_PROP == value) return;
				SchemaProperties.LIST_YMonths.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'allMWeeks' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of allMWeeks. 
 		/// </summary>	
        public bool allMWeeks
		{
			get
			{				
				return this.allMWeeks_PROP;
			}
			set
			{				
				// This flag only gates its own SetData call; it does not clear or fill
				// LIST_MWeeks.
				if (this.allMWeeks_PROP == value) return;
				SchemaProperties.allMWeeks.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'allWDays' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of allWDays. 
 		/// </summary>	
        public bool allWDays
		{
			get
			{				
				return this.allWDays_PROP;
			}
			set
			{				
				if (this.allWDays_PROP == value) return;
				SchemaProperties.allWDays.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'allYMonths' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of allYMonths. 
 		/// </summary>	
        public bool allYMonths
		{
			get
			{				
				return this.allYMonths_PROP;
			}
			set
			{				
				if (this.allYMonths_PROP == value) return;
				SchemaProperties.allYMonths.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'IsOnceMode' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of IsOnceMode. 
 		/// </summary>	
        public bool IsOnceMode
		{
			get
			{				
				return this.IsOnceMode_PROP;
			}
			set
			{				
				// IsOnceMode is kept apart from SchedMode. Changing either never updates the
				// other, so a caller must keep them consistent.
				if (this.IsOnceMode_PROP == value) return;
				SchemaProperties.IsOnceMode.SetData(this, value);
			}
		}
		#region Static Schema Information

        /// <summary>
        /// Initializes the schame descibing the entity type. If partial parameter is true the the partial schema will be returned,
        /// it is possible the partial schema will be returned even if it yeilds an incomplete and malfuntioning entity as it knows about 
        /// entity inheritance and giving it priority
        /// </summary>
        /// <param name="partial">if true the partial schema will be returned</param>
        new static void InitializeSchema(bool partial = true)
        {
            // RawSchema is created once, with CreateEntity as the factory delegate. Later calls
            // reuse the same instance and only get as far as the Partial check.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(DecodedSchedule), CreateEntity, "decodedschedule", "DecodedSchedule");            

            // The fields are completed only when the full schema is asked for and RawSchema still
            // reports itself partial. The static constructor passes true, so this block never runs
            // during type initialization.
            if (!partial && RawSchema.Partial)
            {
                // complete schema ->
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);                
                // Every SchemaProperties field stays null until this block runs, and every setter
                // calls SetData on one of them. A setter given a changed value before Schema has
                // been read once would therefore throw NullReferenceException. Each name string
                // matches its C# property name, and each type matches the property type except
                // SchedMode.
                SchemaProperties.Active = schema.AddDataProperty(typeof(bool), "Active");
                SchemaProperties.SchedString = schema.AddDataProperty(typeof(string), "SchedString");
                SchemaProperties.SchedError = schema.AddDataProperty(typeof(string), "SchedError");
                SchemaProperties.SchedErrorPart = schema.AddDataProperty(typeof(string), "SchedErrorPart");
                // SchedMode is registered with typeof(int) although the property and its field are
                // ScheduleMode. It is the only column whose registered type differs from its C#
                // type, so change the enum or this line only together with the other.
                SchemaProperties.SchedMode = schema.AddDataProperty(typeof(int), "SchedMode");
                SchemaProperties.NMinutes = schema.AddDataProperty(typeof(int), "NMinutes");
                SchemaProperties.NExceptHours = schema.AddDataProperty(typeof(int), "NExceptHours");
                SchemaProperties.NExceptHour = schema.AddDataProperty(typeof(int), "NExceptHour");
                SchemaProperties.LIST_MDays = schema.AddDataProperty(typeof(string), "LIST_MDays");
                SchemaProperties.LIST_AtHours = schema.AddDataProperty(typeof(string), "LIST_AtHours");
                SchemaProperties.LIST_AtMinutes = schema.AddDataProperty(typeof(string), "LIST_AtMinutes");
                SchemaProperties.LIST_WDays = schema.AddDataProperty(typeof(string), "LIST_WDays");
                SchemaProperties.LIST_MWeeks = schema.AddDataProperty(typeof(string), "LIST_MWeeks");
                SchemaProperties.LIST_YMonths = schema.AddDataProperty(typeof(string), "LIST_YMonths");
                SchemaProperties.allMWeeks = schema.AddDataProperty(typeof(bool), "allMWeeks");
                SchemaProperties.allWDays = schema.AddDataProperty(typeof(bool), "allWDays");
                SchemaProperties.allYMonths = schema.AddDataProperty(typeof(bool), "allYMonths");
                SchemaProperties.IsOnceMode = schema.AddDataProperty(typeof(bool), "IsOnceMode");
			}
        }

        /// <summary>
        /// Static constructor for DecodedSchedule_Entity 
        /// </summary>
        static DecodedSchedule()
        {
            // Only the partial schema is built here, so type initialization never reads
            // BaseEntity.Schema. That happens on the first read of Schema, when
            // InitializeSchema(false) runs.
            InitializeSchema();            
       }

        /// <summary>
        /// The raw (patrial) entity schema as defined by the entity
        /// </summary>
        internal new static EntitySchema RawSchema { get; private set; }
        
        /// <summary>
        /// Object of class EntitySchema that represents the visible (full or partial) schema for this entity 
        /// </summary>
        public new static EntitySchema Schema
        {
            get
            {
                // Every read calls InitializeSchema(false), so the first read of Schema,
                // VirtualSchema or StaticSchema fills SchemaProperties. Later reads skip the block
                // once RawSchema no longer reports Partial.
                InitializeSchema(false);
                return RawSchema;
            }
        }

    	/// <summary>
		/// Gets a reference to the EntitySchema instance for the corresponding entity - an instance of this class.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                // This goes through Schema, so reading the schema from any instance also completes
                // the static schema and fills SchemaProperties.
                return Schema;
            }
        }

    	/// <summary>
		/// Gets static entity schema object.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        new public EntitySchema StaticSchema
        {
            get
            {
                // This is the same object as Schema and VirtualSchema, with the same completing
                // side effect on first read.
                return Schema;
            }
        }

        /// <summary>
        /// Container class for the entity schema properties which describe entity's fields
        /// </summary>
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
			/// <summary>
    		/// Value of the 'Active' schema property.
			/// 
			/// Value of Active. 
			/// </summary>
			public static SchemaDataProperty Active;
			
			/// <summary>
    		/// Value of the 'SchedString' schema property.
			/// 
			/// Value of SchedString. 
			/// </summary>
			public static SchemaDataProperty SchedString;
			
			/// <summary>
    		/// Value of the 'SchedError' schema property.
			/// 
			/// Value of SchedError. 
			/// </summary>
			public static SchemaDataProperty SchedError;
			
			/// <summary>
    		/// Value of the 'SchedErrorPart' schema property.
			/// 
			/// Value of SchedErrorPart. 
			/// </summary>
			public static SchemaDataProperty SchedErrorPart;
			
			/// <summary>
    		/// Value of the 'SchedMode' schema property.
			/// 
			/// Value of SchedMode. 
			/// </summary>
			public static SchemaDataProperty SchedMode;
			
			/// <summary>
    		/// Value of the 'NMinutes' schema property.
			/// 
			/// Value of NMinutes. 
			/// </summary>
			public static SchemaDataProperty NMinutes;
			
			/// <summary>
    		/// Value of the 'NExceptHours' schema property.
			/// 
			/// Value of NExceptHours. 
			/// </summary>
			public static SchemaDataProperty NExceptHours;
			
			/// <summary>
    		/// Value of the 'NExceptHour' schema property.
			/// 
			/// Value of NExceptHour. 
			/// </summary>
			public static SchemaDataProperty NExceptHour;
			
			/// <summary>
    		/// Value of the 'LIST_MDays' schema property.
			/// 
			/// Value of LIST_MDays. 
			/// </summary>
			public static SchemaDataProperty LIST_MDays;
			
			/// <summary>
    		/// Value of the 'LIST_AtHours' schema property.
			/// 
			/// Value of LIST_AtHours. 
			/// </summary>
			public static SchemaDataProperty LIST_AtHours;
			
			/// <summary>
    		/// Value of the 'LIST_AtMinutes' schema property.
			/// 
			/// Value of LIST_AtMinutes. 
			/// </summary>
			public static SchemaDataProperty LIST_AtMinutes;
			
			/// <summary>
    		/// Value of the 'LIST_WDays' schema property.
			/// 
			/// Value of LIST_WDays. 
			/// </summary>
			public static SchemaDataProperty LIST_WDays;
			
			/// <summary>
    		/// Value of the 'LIST_MWeeks' schema property.
			/// 
			/// Value of LIST_MWeeks. 
			/// </summary>
			public static SchemaDataProperty LIST_MWeeks;
			
			/// <summary>
    		/// Value of the 'LIST_YMonths' schema property.
			/// 
			/// Value of LIST_YMonths. 
			/// </summary>
			public static SchemaDataProperty LIST_YMonths;
			
			/// <summary>
    		/// Value of the 'allMWeeks' schema property.
			/// 
			/// Value of allMWeeks. 
			/// </summary>
			public static SchemaDataProperty allMWeeks;
			
			/// <summary>
    		/// Value of the 'allWDays' schema property.
			/// 
			/// Value of allWDays. 
			/// </summary>
			public static SchemaDataProperty allWDays;
			
			/// <summary>
    		/// Value of the 'allYMonths' schema property.
			/// 
			/// Value of allYMonths. 
			/// </summary>
			public static SchemaDataProperty allYMonths;
			
			/// <summary>
    		/// Value of the 'IsOnceMode' schema property.
			/// 
			/// Value of IsOnceMode. 
			/// </summary>
			public static SchemaDataProperty IsOnceMode;
 		}
 		#endregion
	}
}
