namespace Com.JalteRix.VSR.UI.ClientModel
{
	using System;
	using System.Linq;

	using Com.JalteRix.Util.Entities.Framework;

	/// <summary>
	/// Data entity that represents a row from the 'AppStats' stable within the database, as well
	/// as various data entities that can be merged with it. Instance properties within represent
	/// individual database columns.
	/// </summary>
	public class AppStats : BaseEntity
	{
		/// <summary>
		/// Value of the 'RT_NumActions' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_NumActions_PROP;

		/// <summary>
		/// Value of the 'RT_NumTargets' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_NumTargets_PROP;

		/// <summary>
		/// Value of the 'RT_NumCreds' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_NumCreds_PROP;

		/// <summary>
		/// Value of the 'RT_NumScripts' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_NumScripts_PROP;

		/// <summary>
		/// Value of the 'RT_DBFileSizeMB' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_DBFileSizeMB_PROP;

		/// <summary>
		/// Value of the 'RT_StartupDetails' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_StartupDetails_PROP;

		/// <summary>
		/// Value of the 'RT_StartupError' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_StartupError_PROP;

		/// <summary>
		/// Value of the 'RT_ProductVersion' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_ProductVersion_PROP;

		/// <summary>
		/// Value of the 'RT_DynCurrentUser' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_DynCurrentUser_PROP;

		/// <summary>
		/// Value of the 'RT_DynCurrentUserAccounts' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_DynCurrentUserAccounts_PROP;

		/// <summary>
		/// Value of the 'RT_DynCurrentUserRoleID' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected long RT_DynCurrentUserRoleID_PROP;

		/// <summary>
		/// Value of the 'RT_IDLIST_DynCurrentUserOwnerIDs' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected string RT_IDLIST_DynCurrentUserOwnerIDs_PROP;

		/// <summary>
		/// Value of the 'RT_EndUserUsageRatio' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_EndUserUsageRatio_PROP;

		/// <summary>
		/// Value of the 'RT_EndUserLimit' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.
		/// Consider this property read-only as the entity will modify it only using internal methods. 
		/// </summary>
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected int RT_EndUserLimit_PROP;

		/// <summary>
		/// Instantiates a brank 'AppStats' entity
		/// </summary>
		public AppStats() : base()
		{
			// The fields are assigned directly, not through the setters, so construction makes no
			// SetData call and works before SchemaProperties is filled.
			this.RT_NumActions_PROP = 0;
			this.RT_NumTargets_PROP = 0;
			this.RT_NumCreds_PROP = 0;
			this.RT_NumScripts_PROP = 0;
			this.RT_DBFileSizeMB_PROP = 0;
			// Text columns start as "" rather than null, so a fresh entity never returns null
			// here, and assigning "" is a no-op.
			this.RT_StartupDetails_PROP = "";
			this.RT_StartupError_PROP = "";
			this.RT_ProductVersion_PROP = "";
			this.RT_DynCurrentUser_PROP = "";
			this.RT_DynCurrentUserAccounts_PROP = "";
			this.RT_DynCurrentUserRoleID_PROP = 0;
			this.RT_IDLIST_DynCurrentUserOwnerIDs_PROP = "";
			this.RT_EndUserUsageRatio_PROP = 0;
			this.RT_EndUserLimit_PROP = 0;

		}

		/// <summary>
		/// Entity instance constructor (internal for invocation by the EntitySchema delegate)
		/// </summary>
		internal static new AppStats CreateEntity()
        {
            // This is passed to EntitySchema as the factory. Being static and declared new, it is
            // not reached through BaseEntity.CreateEntity.
            return new AppStats();
        }
		
		/// <summary>
		/// Gets or sets the value of the 'RT_NumActions' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_NumActions. 
 		/// </summary>	
        public int RT_NumActions
		{
			get
			{				
				return this.RT_NumActions_PROP;
			}
			set
			{				
				// Comparing first means that assigning the current value never calls SetData. The
				// setter never writes RT_NumActions_PROP itself, so the getter reflects a new
				// value only if SetData stores it.
				if (this.RT_NumActions_PROP == value) return;
				SchemaProperties.RT_NumActions.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_NumTargets' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_NumTargets. 
 		/// </summary>	
        public int RT_NumTargets
		{
			get
			{				
				return this.RT_NumTargets_PROP;
			}
			set
			{				
				if (this.RT_NumTargets_PROP == value) return;
				SchemaProperties.RT_NumTargets.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_NumCreds' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_NumCreds. 
 		/// </summary>	
        public int RT_NumCreds
		{
			get
			{				
				return this.RT_NumCreds_PROP;
			}
			set
			{				
				if (this.RT_NumCreds_PROP == value) return;
				SchemaProperties.RT_NumCreds.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_NumScripts' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_NumScripts. 
 		/// </summary>	
        public int RT_NumScripts
		{
			get
			{				
				return this.RT_NumScripts_PROP;
			}
			set
			{				
				if (this.RT_NumScripts_PROP == value) return;
				SchemaProperties.RT_NumScripts.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_DBFileSizeMB' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_DBFileSizeMB. 
 		/// </summary>	
        public int RT_DBFileSizeMB
		{
			get
			{				
				return this.RT_DBFileSizeMB_PROP;
			}
			set
			{				
				// No range or sign check is made here; any int, including negatives, reaches
				// SetData when it differs.
				if (this.RT_DBFileSizeMB_PROP == value) return;
				SchemaProperties.RT_DBFileSizeMB.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_StartupDetails' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_StartupDetails. 
 		/// </summary>	
        public string RT_StartupDetails
		{
			get
			{				
				return this.RT_StartupDetails_PROP;
			}
			set
			{				
				// String == compares contents, so an equal string skips SetData. null differs from
				// "", so setting null on a fresh entity does reach SetData.
				if (this.RT_StartupDetails_PROP == value) return;
				SchemaProperties.RT_StartupDetails.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_StartupError' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_StartupError. 
 		/// </summary>	
        public string RT_StartupError
		{
			get
			{				
				return this.RT_StartupError_PROP;
			}
			set
			{				
				if (this.RT_StartupError_PROP == value) return;
				SchemaProperties.RT_StartupError.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_ProductVersion' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_ProductVersion. 
 		/// </summary>	
        public string RT_ProductVersion
		{
			get
			{				
				return this.RT_ProductVersion_PROP;
			}
			set
			{				
				if (this.RT_ProductVersion_PROP == value) return;
				SchemaProperties.RT_ProductVersion.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_DynCurrentUser' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_DynCurrentUser. 
 		/// </summary>	
        public string RT_DynCurrentUser
		{
			get
			{				
				return this.RT_DynCurrentUser_PROP;
			}
			set
			{				
				if (this.RT_DynCurrentUser_PROP == value) return;
				SchemaProperties.RT_DynCurrentUser.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_DynCurrentUserAccounts' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_DynCurrentUserAccounts. 
 		/// </summary>	
        public string RT_DynCurrentUserAccounts
		{
			get
			{				
				return this.RT_DynCurrentUserAccounts_PROP;
			}
			set
			{				
				if (this.RT_DynCurrentUserAccounts_PROP == value) return;
				SchemaProperties.RT_DynCurrentUserAccounts.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_DynCurrentUserRoleID' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_DynCurrentUserRoleID. 
 		/// </summary>	
        public long RT_DynCurrentUserRoleID
		{
			get
			{				
				return this.RT_DynCurrentUserRoleID_PROP;
			}
			set
			{				
				// The comparison is on long, and the value goes to a schema property registered as
				// long.
				if (this.RT_DynCurrentUserRoleID_PROP == value) return;
				SchemaProperties.RT_DynCurrentUserRoleID.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_IDLIST_DynCurrentUserOwnerIDs' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_IDLIST_DynCurrentUserOwnerIDs. 
 		/// </summary>	
        public string RT_IDLIST_DynCurrentUserOwnerIDs
		{
			get
			{				
				return this.RT_IDLIST_DynCurrentUserOwnerIDs_PROP;
			}
			set
			{				
				// The ID list is one string compared as a whole, so "1,2" and "2,1" count as a
				// change and call SetData.
				if (this.RT_IDLIST_DynCurrentUserOwnerIDs_PROP == value) return;
				SchemaProperties.RT_IDLIST_DynCurrentUserOwnerIDs.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_EndUserUsageRatio' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_EndUserUsageRatio. 
 		/// </summary>	
        public int RT_EndUserUsageRatio
		{
			get
			{				
				return this.RT_EndUserUsageRatio_PROP;
			}
			set
			{				
				// This is stored as a plain int; nothing here ties it to RT_EndUserLimit or
				// recomputes it when that limit changes.
				if (this.RT_EndUserUsageRatio_PROP == value) return;
				SchemaProperties.RT_EndUserUsageRatio.SetData(this, value);
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the 'RT_EndUserLimit' virtual property. Allows storage of values without actually creating a 
		/// physical field for them to be stored within.		/// 
		/// Value of RT_EndUserLimit. 
 		/// </summary>	
        public int RT_EndUserLimit
		{
			get
			{				
				return this.RT_EndUserLimit_PROP;
			}
			set
			{				
				// Setting the limit does not recompute RT_EndUserUsageRatio; each column changes
				// only through its own setter.
				if (this.RT_EndUserLimit_PROP == value) return;
				SchemaProperties.RT_EndUserLimit.SetData(this, value);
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
            // RawSchema is built once, with CreateEntity as the factory delegate. Later calls
            // reuse it and only reach the Partial check.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(AppStats), CreateEntity, "appstats", "AppStats");            

            // The fields are completed only when the full schema is requested and RawSchema still
            // reports partial. The static constructor passes true, so type initialization never
            // reaches this block.
            if (!partial && RawSchema.Partial)
            {
                // complete schema ->
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);                
                // Every SchemaProperties field stays null until this block runs, and every setter
                // calls SetData on one of them. A setter given a changed value before Schema has
                // been read once would throw NullReferenceException. Each type here must match the
                // C# property type.
                SchemaProperties.RT_NumActions = schema.AddDataProperty(typeof(int), "RT_NumActions");
                SchemaProperties.RT_NumTargets = schema.AddDataProperty(typeof(int), "RT_NumTargets");
                SchemaProperties.RT_NumCreds = schema.AddDataProperty(typeof(int), "RT_NumCreds");
                SchemaProperties.RT_NumScripts = schema.AddDataProperty(typeof(int), "RT_NumScripts");
                SchemaProperties.RT_DBFileSizeMB = schema.AddDataProperty(typeof(int), "RT_DBFileSizeMB");
                SchemaProperties.RT_StartupDetails = schema.AddDataProperty(typeof(string), "RT_StartupDetails");
                SchemaProperties.RT_StartupError = schema.AddDataProperty(typeof(string), "RT_StartupError");
                SchemaProperties.RT_ProductVersion = schema.AddDataProperty(typeof(string), "RT_ProductVersion");
                SchemaProperties.RT_DynCurrentUser = schema.AddDataProperty(typeof(string), "RT_DynCurrentUser");
                SchemaProperties.RT_DynCurrentUserAccounts = schema.AddDataProperty(typeof(string), "RT_DynCurrentUserAccounts");
                // This is the only long column. Keep typeof(long) in step with the long property
                // and its field.
                SchemaProperties.RT_DynCurrentUserRoleID = schema.AddDataProperty(typeof(long), "RT_DynCurrentUserRoleID");
                SchemaProperties.RT_IDLIST_DynCurrentUserOwnerIDs = schema.AddDataProperty(typeof(string), "RT_IDLIST_DynCurrentUserOwnerIDs");
                SchemaProperties.RT_EndUserUsageRatio = schema.AddDataProperty(typeof(int), "RT_EndUserUsageRatio");
                SchemaProperties.RT_EndUserLimit = schema.AddDataProperty(typeof(int), "RT_EndUserLimit");
			}
        }

        /// <summary>
        /// Static constructor for AppStats_Entity 
        /// </summary>
        static AppStats()
        {
            // Only the partial schema is built here, so BaseEntity.Schema is first read when
            // Schema is read and InitializeSchema(false) runs.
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
                // Each read calls InitializeSchema(false), so the first read of Schema,
                // VirtualSchema or StaticSchema fills SchemaProperties. Later reads skip the block
                // once RawSchema stops reporting Partial.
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
                // This goes through Schema, so asking any instance for its schema also completes
                // the static schema.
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
                // This returns the same object as Schema, with the same completing effect on first
                // read.
                return Schema;
            }
        }

        /// <summary>
        /// Container class for the entity schema properties which describe entity's fields
        /// </summary>
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
			/// <summary>
    		/// Value of the 'RT_NumActions' schema property.
			/// 
			/// Value of RT_NumActions. 
			/// </summary>
			public static SchemaDataProperty RT_NumActions;
			
			/// <summary>
    		/// Value of the 'RT_NumTargets' schema property.
			/// 
			/// Value of RT_NumTargets. 
			/// </summary>
			public static SchemaDataProperty RT_NumTargets;
			
			/// <summary>
    		/// Value of the 'RT_NumCreds' schema property.
			/// 
			/// Value of RT_NumCreds. 
			/// </summary>
			public static SchemaDataProperty RT_NumCreds;
			
			/// <summary>
    		/// Value of the 'RT_NumScripts' schema property.
			/// 
			/// Value of RT_NumScripts. 
			/// </summary>
			public static SchemaDataProperty RT_NumScripts;
			
			/// <summary>
    		/// Value of the 'RT_DBFileSizeMB' schema property.
			/// 
			/// Value of RT_DBFileSizeMB. 
			/// </summary>
			public static SchemaDataProperty RT_DBFileSizeMB;
			
			/// <summary>
    		/// Value of the 'RT_StartupDetails' schema property.
			/// 
			/// Value of RT_StartupDetails. 
			/// </summary>
			public static SchemaDataProperty RT_StartupDetails;
			
			/// <summary>
    		/// Value of the 'RT_StartupError' schema property.
			/// 
			/// Value of RT_StartupError. 
			/// </summary>
			public static SchemaDataProperty RT_StartupError;
			
			/// <summary>
    		/// Value of the 'RT_ProductVersion' schema property.
			/// 
			/// Value of RT_ProductVersion. 
			/// </summary>
			public static SchemaDataProperty RT_ProductVersion;
			
			/// <summary>
    		/// Value of the 'RT_DynCurrentUser' schema property.
			/// 
			/// Value of RT_DynCurrentUser. 
			/// </summary>
			public static SchemaDataProperty RT_DynCurrentUser;
			
			/// <summary>
    		/// Value of the 'RT_DynCurrentUserAccounts' schema property.
			/// 
			/// Value of RT_DynCurrentUserAccounts. 
			/// </summary>
			public static SchemaDataProperty RT_DynCurrentUserAccounts;
			
			/// <summary>
    		/// Value of the 'RT_DynCurrentUserRoleID' schema property.
			/// 
			/// Value of RT_DynCurrentUserRoleID. 
			/// </summary>
			public static SchemaDataProperty RT_DynCurrentUserRoleID;
			
			/// <summary>
    		/// Value of the 'RT_IDLIST_DynCurrentUserOwnerIDs' schema property.
			/// 
			/// Value of RT_IDLIST_DynCurrentUserOwnerIDs. 
			/// </summary>
			public static SchemaDataProperty RT_IDLIST_DynCurrentUserOwnerIDs;
			
			/// <summary>
    		/// Value of the 'RT_EndUserUsageRatio' schema property.
			/// 
			/// Value of RT_EndUserUsageRatio. 
			/// </summary>
			public static SchemaDataProperty RT_EndUserUsageRatio;
			
			/// <summary>
    		/// Value of the 'RT_EndUserLimit' schema property.
			/// 
			/// Value of RT_EndUserLimit. 
			/// </summary>
			public static SchemaDataProperty RT_EndUserLimit;
 		}
 		#endregion
	}
}
