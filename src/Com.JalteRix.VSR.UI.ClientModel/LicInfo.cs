/*
 * Maps one row of the 'licinfo' table onto an entity object whose license, owner, limit and
 * serial-number values live in protected backing fields. Each public property reads its backing
 * field directly. Each write goes through a static SchemaDataProperty descriptor's SetData, unless
 * the new value equals the current one. The schema is built in two steps. The static constructor
 * creates only a partial schema. The first read of Schema finishes it against BaseEntity.Schema
 * and assigns every descriptor in SchemaProperties. The setters need those descriptors, so Schema
 * has to have been read, directly or through VirtualSchema or StaticSchema, before any property is
 * assigned.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
	using System;
	using System.Diagnostics;
	using System.Resources;
	using Com.JalteRix.Util.Entities.Framework;

	// C# model for table 'licinfo'.
	public class LicInfo : BaseEntity
	{
		#region properties
		// Virtual implementation of abstract base that resolves the schema
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }

		/// <summary>
		/// Unlike the override above, this reaches the same LicInfo.Schema without virtual
		/// dispatch, so a subclass overriding VirtualSchema still gets this class's schema here;
		/// the read also forces the full schema build.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema { get { return LicInfo.Schema; } }

		/// <summary>
		/// schema properties for the entity 'licinfo'-
		/// </summary>
		public new class SchemaProperties :
				BaseEntity.SchemaProperties
		{
			/// <summary>
			/// Each descriptor here stays null until InitializeSchema(false) runs with a partial
			/// RawSchema, and the matching setter calls SetData on it, so the assignments below
			/// must happen first.
			/// </summary>
			public static SchemaDataProperty FirstName;
			public static SchemaDataProperty LastName;
			public static SchemaDataProperty MailAddress;
			public static SchemaDataProperty Company;
			/// <summary>
			/// RemainingDays, Expired and ExpiresOn are separate stored values; nothing in this
			/// class derives one from another, so whoever fills the entity must keep them
			/// consistent.
			/// </summary>
			public static SchemaDataProperty RemainingDays;
			public static SchemaDataProperty ExpiresOn;
			public static SchemaDataProperty LicenseType;
			public static SchemaDataProperty Street;
			public static SchemaDataProperty ZIPCode;
			public static SchemaDataProperty City;
			public static SchemaDataProperty Country;
			public static SchemaDataProperty Expired;
			public static SchemaDataProperty UserLimit;
			public static SchemaDataProperty UsersRemaining;
			/// <summary>
			/// Features is a plain string column; any structure inside it is not parsed by this
			/// class.
			/// </summary>
			public static SchemaDataProperty Features;
			public static SchemaDataProperty WebsLimit;
			public static SchemaDataProperty WebsMicroLimit;
			public static SchemaDataProperty EmailInLimit;
			public static SchemaDataProperty OEMName;
			/// <summary>
			/// Names prefixed RT_ are registered in the schema like every other data property; the
			/// prefix changes nothing in how this class stores or sets them.
			/// </summary>
			public static SchemaDataProperty RT_LicOwner;
			public static SchemaDataProperty HWID;
			public static SchemaDataProperty RT_InternetProxy;
			public static SchemaDataProperty MntUntil;
			public static SchemaDataProperty MntVersion;
			public static SchemaDataProperty SerNoBase;
			public static SchemaDataProperty SerNoMNT;
			public static SchemaDataProperty SerNoOEM;
			public static SchemaDataProperty SerNoWebS;
			public static SchemaDataProperty SerNoSQL;
			public static SchemaDataProperty SerNoMail;
			public static SchemaDataProperty InitNotes;
			public static SchemaDataProperty Initialized;
			public static SchemaDataProperty EndUserLimit;
			public static SchemaDataProperty EndUserRemaining;
			public static SchemaDataProperty SerNoEndUser;
			public static SchemaDataProperty SerNoPWS;
			/// <summary>
			/// Registered is a string while RT_Registered is a bool, so the two cannot be compared
			/// directly without a conversion the caller chooses.
			/// </summary>
			public static SchemaDataProperty Registered;
			public static SchemaDataProperty RT_Registered;
			public static SchemaDataProperty ActionLimit;
			public static SchemaDataProperty OEMEditionId;
			public static SchemaDataProperty OEMEditionName;

		}
		#endregion

		#region data fields
		/// <summary>
		/// Writes every backing field directly instead of through the public setters, so defaults
		/// are set without calling SetData and without needing the schema descriptors to exist yet.
		/// Strings start as empty rather than null, numbers at 0, flags at false, and both DateTime
		/// fields at DateTime.MinValue. Because the setters compare against these values, assigning
		/// "" or 0 to a fresh entity is a no-op, while assigning null to a string is a change.
		/// </summary>
		public LicInfo()
		{
			this.FirstName_PROP = "";
			this.LastName_PROP = "";
			this.MailAddress_PROP = "";
			this.Company_PROP = "";
			this.RemainingDays_PROP = 0;
			this.ExpiresOn_PROP = default(DateTime);
			// The enum default NotAssigned is kept in the field, although the schema registers
			// this column as int.
			this.LicenseType_PROP = LicenseTypes.NotAssigned;
			this.Street_PROP = "";
			this.ZIPCode_PROP = "";
			this.City_PROP = "";
			this.Country_PROP = "";
			this.Expired_PROP = false;
			this.UserLimit_PROP = 0;
			this.UsersRemaining_PROP = 0;
			this.Features_PROP = "";
			this.WebsLimit_PROP = 0;
			this.WebsMicroLimit_PROP = 0;
			this.EmailInLimit_PROP = 0;
			this.OEMName_PROP = "";
			this.RT_LicOwner_PROP = "";
			this.HWID_PROP = "";
			this.RT_InternetProxy_PROP = "";
			this.MntUntil_PROP = default(DateTime);
			this.MntVersion_PROP = "";
			this.SerNoBase_PROP = "";
			this.SerNoMNT_PROP = "";
			this.SerNoOEM_PROP = "";
			this.SerNoWebS_PROP = "";
			this.SerNoSQL_PROP = "";
			this.SerNoMail_PROP = "";
			this.InitNotes_PROP = "";
			// Initialized is stored as a string, not a bool, and starts empty like the other text
			// fields.
			this.Initialized_PROP = "";
			this.EndUserLimit_PROP = 0;
			this.EndUserRemaining_PROP = 0;
			this.SerNoEndUser_PROP = "";
			this.SerNoPWS_PROP = "";
			this.Registered_PROP = "";
			this.RT_Registered_PROP = false;
			this.ActionLimit_PROP = 0;
			// OEMEditionId starts at 0 next to an empty OEMEditionName; the class does not link
			// the id to the name.
			this.OEMEditionId_PROP = 0;
			this.OEMEditionName_PROP = "";
		}
		// Properties and Fields
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string FirstName_PROP;
		/// <summary>
		/// Every property below follows the same pattern: the getter returns the backing field, and
		/// the setter hands the new value to the descriptor of the same name. This class never
		/// writes the field after construction, so the getter only reflects a change if SetData
		/// stores it back into the field.
		/// </summary>
		public string FirstName
		{
			get { return FirstName_PROP; }
			set
			{
				// String == compares by value, ordinally, so assigning an equal string skips
				// SetData entirely; null and "" count as different, so setting null over the
				// default "" still goes through.
				if (FirstName_PROP == value) { return; }
				LicInfo.SchemaProperties.FirstName.SetData (this, value);
			}
		}

		/// <summary>
		/// Hiding the backing field from the debugger leaves only the public property visible when
		/// inspecting an instance, which avoids showing every value twice.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string LastName_PROP;
		public string LastName
		{
			get { return LastName_PROP; }
			set
			{
				if (LastName_PROP == value) { return; }
				LicInfo.SchemaProperties.LastName.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string MailAddress_PROP;
		public string MailAddress
		{
			get { return MailAddress_PROP; }
			set
			{
				if (MailAddress_PROP == value) { return; }
				LicInfo.SchemaProperties.MailAddress.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Company_PROP;
		public string Company
		{
			get { return Company_PROP; }
			set
			{
				if (Company_PROP == value) { return; }
				LicInfo.SchemaProperties.Company.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int RemainingDays_PROP;
		/// <summary>
		/// RemainingDays is an int with no range check here, so negative counts pass straight to
		/// SetData.
		/// </summary>
		public int RemainingDays
		{
			get { return RemainingDays_PROP; }
			set
			{
				if (RemainingDays_PROP == value) { return; }
				LicInfo.SchemaProperties.RemainingDays.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected DateTime ExpiresOn_PROP;
		public DateTime ExpiresOn
		{
			get { return ExpiresOn_PROP; }
			set
			{
				// DateTime equality compares ticks only and ignores Kind, so a Local and a Utc
				// value with the same ticks are treated as equal and the write is skipped.
				if (ExpiresOn_PROP == value) { return; }
				LicInfo.SchemaProperties.ExpiresOn.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected LicenseTypes LicenseType_PROP;
		public LicenseTypes LicenseType
		{
			get { return LicenseType_PROP; }
			set
			{
				// Enum values compare by their underlying number, so only a different LicenseTypes
				// member reaches SetData, which receives the enum while the schema lists the
				// column as int.
				if (LicenseType_PROP == value) { return; }
				LicInfo.SchemaProperties.LicenseType.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Street_PROP;
		public string Street
		{
			get { return Street_PROP; }
			set
			{
				if (Street_PROP == value) { return; }
				LicInfo.SchemaProperties.Street.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string ZIPCode_PROP;
		public string ZIPCode
		{
			get { return ZIPCode_PROP; }
			set
			{
				if (ZIPCode_PROP == value) { return; }
				LicInfo.SchemaProperties.ZIPCode.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string City_PROP;
		public string City
		{
			get { return City_PROP; }
			set
			{
				if (City_PROP == value) { return; }
				LicInfo.SchemaProperties.City.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Country_PROP;
		public string Country
		{
			get { return Country_PROP; }
			set
			{
				if (Country_PROP == value) { return; }
				LicInfo.SchemaProperties.Country.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected bool Expired_PROP;
		public bool Expired
		{
			get { return Expired_PROP; }
			set
			{
				// For a bool the guard means SetData runs only when the flag actually flips, for
				// example false to true.
				if (Expired_PROP == value) { return; }
				LicInfo.SchemaProperties.Expired.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int UserLimit_PROP;
		/// <summary>
		/// The limit and remaining counts below are independent ints; nothing here keeps
		/// UsersRemaining at or under UserLimit or recomputes one from the other.
		/// </summary>
		public int UserLimit
		{
			get { return UserLimit_PROP; }
			set
			{
				if (UserLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.UserLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int UsersRemaining_PROP;
		public int UsersRemaining
		{
			get { return UsersRemaining_PROP; }
			set
			{
				if (UsersRemaining_PROP == value) { return; }
				LicInfo.SchemaProperties.UsersRemaining.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Features_PROP;
		public string Features
		{
			get { return Features_PROP; }
			set
			{
				if (Features_PROP == value) { return; }
				LicInfo.SchemaProperties.Features.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int WebsLimit_PROP;
		public int WebsLimit
		{
			get { return WebsLimit_PROP; }
			set
			{
				if (WebsLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.WebsLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int WebsMicroLimit_PROP;
		public int WebsMicroLimit
		{
			get { return WebsMicroLimit_PROP; }
			set
			{
				if (WebsMicroLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.WebsMicroLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int EmailInLimit_PROP;
		public int EmailInLimit
		{
			get { return EmailInLimit_PROP; }
			set
			{
				if (EmailInLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.EmailInLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string OEMName_PROP;
		public string OEMName
		{
			get { return OEMName_PROP; }
			set
			{
				if (OEMName_PROP == value) { return; }
				LicInfo.SchemaProperties.OEMName.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string RT_LicOwner_PROP;
		public string RT_LicOwner
		{
			get { return RT_LicOwner_PROP; }
			set
			{
				if (RT_LicOwner_PROP == value) { return; }
				LicInfo.SchemaProperties.RT_LicOwner.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string HWID_PROP;
		/// <summary>
		/// HWID is stored and compared as an ordinary string; any format is up to the code that
		/// supplies it.
		/// </summary>
		public string HWID
		{
			get { return HWID_PROP; }
			set
			{
				if (HWID_PROP == value) { return; }
				LicInfo.SchemaProperties.HWID.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string RT_InternetProxy_PROP;
		public string RT_InternetProxy
		{
			get { return RT_InternetProxy_PROP; }
			set
			{
				if (RT_InternetProxy_PROP == value) { return; }
				LicInfo.SchemaProperties.RT_InternetProxy.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected DateTime MntUntil_PROP;
		/// <summary>
		/// MntUntil follows the same tick-only DateTime comparison as ExpiresOn.
		/// </summary>
		public DateTime MntUntil
		{
			get { return MntUntil_PROP; }
			set
			{
				if (MntUntil_PROP == value) { return; }
				LicInfo.SchemaProperties.MntUntil.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string MntVersion_PROP;
		public string MntVersion
		{
			get { return MntVersion_PROP; }
			set
			{
				if (MntVersion_PROP == value) { return; }
				LicInfo.SchemaProperties.MntVersion.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoBase_PROP;
		/// <summary>
		/// The SerNo* properties are plain strings with no validation here; an equal serial is not
		/// re-sent, a different one always is.
		/// </summary>
		public string SerNoBase
		{
			get { return SerNoBase_PROP; }
			set
			{
				if (SerNoBase_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoBase.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoMNT_PROP;
		public string SerNoMNT
		{
			get { return SerNoMNT_PROP; }
			set
			{
				if (SerNoMNT_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoMNT.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoOEM_PROP;
		public string SerNoOEM
		{
			get { return SerNoOEM_PROP; }
			set
			{
				if (SerNoOEM_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoOEM.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoWebS_PROP;
		public string SerNoWebS
		{
			get { return SerNoWebS_PROP; }
			set
			{
				if (SerNoWebS_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoWebS.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoSQL_PROP;
		public string SerNoSQL
		{
			get { return SerNoSQL_PROP; }
			set
			{
				if (SerNoSQL_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoSQL.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoMail_PROP;
		public string SerNoMail
		{
			get { return SerNoMail_PROP; }
			set
			{
				if (SerNoMail_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoMail.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string InitNotes_PROP;
		public string InitNotes
		{
			get { return InitNotes_PROP; }
			set
			{
				if (InitNotes_PROP == value) { return; }
				LicInfo.SchemaProperties.InitNotes.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Initialized_PROP;
		/// <summary>
		/// Because Initialized is a string, a caller checking it must decide what text counts as
		/// initialized; the class only stores and compares it.
		/// </summary>
		public string Initialized
		{
			get { return Initialized_PROP; }
			set
			{
				if (Initialized_PROP == value) { return; }
				LicInfo.SchemaProperties.Initialized.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int EndUserLimit_PROP;
		public int EndUserLimit
		{
			get { return EndUserLimit_PROP; }
			set
			{
				if (EndUserLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.EndUserLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int EndUserRemaining_PROP;
		public int EndUserRemaining
		{
			get { return EndUserRemaining_PROP; }
			set
			{
				if (EndUserRemaining_PROP == value) { return; }
				LicInfo.SchemaProperties.EndUserRemaining.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoEndUser_PROP;
		public string SerNoEndUser
		{
			get { return SerNoEndUser_PROP; }
			set
			{
				if (SerNoEndUser_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoEndUser.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string SerNoPWS_PROP;
		public string SerNoPWS
		{
			get { return SerNoPWS_PROP; }
			set
			{
				if (SerNoPWS_PROP == value) { return; }
				LicInfo.SchemaProperties.SerNoPWS.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string Registered_PROP;
		public string Registered
		{
			get { return Registered_PROP; }
			set
			{
				if (Registered_PROP == value) { return; }
				LicInfo.SchemaProperties.Registered.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected bool RT_Registered_PROP;
		/// <summary>
		/// RT_Registered uses the same bool guard as Expired, calling SetData only when the value
		/// changes.
		/// </summary>
		public bool RT_Registered
		{
			get { return RT_Registered_PROP; }
			set
			{
				if (RT_Registered_PROP == value) { return; }
				LicInfo.SchemaProperties.RT_Registered.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int ActionLimit_PROP;
		public int ActionLimit
		{
			get { return ActionLimit_PROP; }
			set
			{
				if (ActionLimit_PROP == value) { return; }
				LicInfo.SchemaProperties.ActionLimit.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected int OEMEditionId_PROP;
		public int OEMEditionId
		{
			get { return OEMEditionId_PROP; }
			set
			{
				if (OEMEditionId_PROP == value) { return; }
				LicInfo.SchemaProperties.OEMEditionId.SetData (this, value);
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		protected string OEMEditionName_PROP;
		/// <summary>
		/// OEMEditionName is the last property; its descriptor is also the last one added in
		/// InitializeSchema, keeping declaration and registration order the same.
		/// </summary>
		public string OEMEditionName
		{
			get { return OEMEditionName_PROP; }
			set
			{
				if (OEMEditionName_PROP == value) { return; }
				LicInfo.SchemaProperties.OEMEditionName.SetData (this, value);
			}
		}

		#endregion
		#region schema and initialization
		// Schema objects
		internal static EntitySchema RawSchema { get; private set; }
		/// <summary>
		/// Every read calls InitializeSchema(false), so the first read completes the schema and
		/// assigns the descriptors. Later reads find RawSchema already set and only register
		/// properties again if RawSchema.Partial is still true.
		/// </summary>
		public static EntitySchema Schema { get { InitializeSchema (false); return RawSchema; } }

		/// <summary>
		/// The default of true is what the static constructor uses, so that call only creates the
		/// schema object; passing false is what fills in the data properties.
		/// </summary>
		private static void InitializeSchema (bool partial = true)
		{
			// The schema is created once and reused; the arguments pair the CLR type with the
			// table name "licinfo" and the entity name "LicInfo".
			if (RawSchema == null) { RawSchema = new EntitySchema (typeof (LicInfo), null, "licinfo", "LicInfo"); }

			// A partial schema is missing the new data properties. We will create a partial schema in the
			// static initializer and only fill it in the first non static call.
			if (!partial && RawSchema.Partial)
			{
				// FinishSchema is given the base entity's schema, and the returned object is the
				// one the data properties are added to, so the additions below depend on this call
				// coming first.
				EntitySchema schema	= RawSchema.FinishSchema (BaseEntity.Schema);
				// Each call registers a column by CLR type and name and stores the returned
				// descriptor in the matching static field. The name strings must match the
				// property names exactly, because the setters find their descriptor only through
				// these fields.
				LicInfo.SchemaProperties.FirstName = schema.AddDataProperty (typeof (string), "FirstName");
				LicInfo.SchemaProperties.LastName = schema.AddDataProperty (typeof (string), "LastName");
				LicInfo.SchemaProperties.MailAddress = schema.AddDataProperty (typeof (string), "MailAddress");
				LicInfo.SchemaProperties.Company = schema.AddDataProperty (typeof (string), "Company");
				LicInfo.SchemaProperties.RemainingDays = schema.AddDataProperty (typeof (int), "RemainingDays");
				LicInfo.SchemaProperties.ExpiresOn = schema.AddDataProperty (typeof (System.DateTime), "ExpiresOn");
				// LicenseType is registered as int while the CLR property is the LicenseTypes
				// enum, so values pass through the schema as their underlying numbers.
				LicInfo.SchemaProperties.LicenseType = schema.AddDataProperty (typeof (int), "LicenseType");
				LicInfo.SchemaProperties.Street = schema.AddDataProperty (typeof (string), "Street");
				LicInfo.SchemaProperties.ZIPCode = schema.AddDataProperty (typeof (string), "ZIPCode");
				LicInfo.SchemaProperties.City = schema.AddDataProperty (typeof (string), "City");
				LicInfo.SchemaProperties.Country = schema.AddDataProperty (typeof (string), "Country");
				LicInfo.SchemaProperties.Expired = schema.AddDataProperty (typeof (bool), "Expired");
				LicInfo.SchemaProperties.UserLimit = schema.AddDataProperty (typeof (int), "UserLimit");
				LicInfo.SchemaProperties.UsersRemaining = schema.AddDataProperty (typeof (int), "UsersRemaining");
				LicInfo.SchemaProperties.Features = schema.AddDataProperty (typeof (string), "Features");
				LicInfo.SchemaProperties.WebsLimit = schema.AddDataProperty (typeof (int), "WebsLimit");
				LicInfo.SchemaProperties.WebsMicroLimit = schema.AddDataProperty (typeof (int), "WebsMicroLimit");
				LicInfo.SchemaProperties.EmailInLimit = schema.AddDataProperty (typeof (int), "EmailInLimit");
				LicInfo.SchemaProperties.OEMName = schema.AddDataProperty (typeof (string), "OEMName");
				LicInfo.SchemaProperties.RT_LicOwner = schema.AddDataProperty (typeof (string), "RT_LicOwner");
				LicInfo.SchemaProperties.HWID = schema.AddDataProperty (typeof (string), "HWID");
				LicInfo.SchemaProperties.RT_InternetProxy = schema.AddDataProperty (typeof (string), "RT_InternetProxy");
				LicInfo.SchemaProperties.MntUntil = schema.AddDataProperty (typeof (System.DateTime), "MntUntil");
				LicInfo.SchemaProperties.MntVersion = schema.AddDataProperty (typeof (string), "MntVersion");
				LicInfo.SchemaProperties.SerNoBase = schema.AddDataProperty (typeof (string), "SerNoBase");
				LicInfo.SchemaProperties.SerNoMNT = schema.AddDataProperty (typeof (string), "SerNoMNT");
				LicInfo.SchemaProperties.SerNoOEM = schema.AddDataProperty (typeof (string), "SerNoOEM");
				LicInfo.SchemaProperties.SerNoWebS = schema.AddDataProperty (typeof (string), "SerNoWebS");
				LicInfo.SchemaProperties.SerNoSQL = schema.AddDataProperty (typeof (string), "SerNoSQL");
				LicInfo.SchemaProperties.SerNoMail = schema.AddDataProperty (typeof (string), "SerNoMail");
				LicInfo.SchemaProperties.InitNotes = schema.AddDataProperty (typeof (string), "InitNotes");
				LicInfo.SchemaProperties.Initialized = schema.AddDataProperty (typeof (string), "Initialized");
				LicInfo.SchemaProperties.EndUserLimit = schema.AddDataProperty (typeof (int), "EndUserLimit");
				LicInfo.SchemaProperties.EndUserRemaining = schema.AddDataProperty (typeof (int), "EndUserRemaining");
				LicInfo.SchemaProperties.SerNoEndUser = schema.AddDataProperty (typeof (string), "SerNoEndUser");
				LicInfo.SchemaProperties.SerNoPWS = schema.AddDataProperty (typeof (string), "SerNoPWS");
				LicInfo.SchemaProperties.Registered = schema.AddDataProperty (typeof (string), "Registered");
				LicInfo.SchemaProperties.RT_Registered = schema.AddDataProperty (typeof (bool), "RT_Registered");
				LicInfo.SchemaProperties.ActionLimit = schema.AddDataProperty (typeof (int), "ActionLimit");
				LicInfo.SchemaProperties.OEMEditionId = schema.AddDataProperty (typeof (int), "OEMEditionId");
				// Once this last assignment runs, every SchemaProperties field holds a descriptor,
				// and all setters can call SetData.
				LicInfo.SchemaProperties.OEMEditionName = schema.AddDataProperty (typeof (string), "OEMEditionName");
			}
		}

		/// <summary>
		/// Runs before the first instance is created or any static member is used, and takes the
		/// partial path so RawSchema exists early without the descriptors being assigned.
		/// </summary>
		static LicInfo() { InitializeSchema (); }
		#endregion
	}
}
