/*
 * Holds license and license-holder data as an entity whose properties are registered in a lazily
 * built EntitySchema. Each stored property reads its protected backing field directly, but a
 * changed value is handed to the matching static SchemaProperties descriptor's SetData instead of
 * being assigned to the field. The static constructor creates only a partial schema. The full
 * registration runs the first time Schema is read, directly or through VirtualSchema or
 * StaticSchema, and only that pass fills the descriptors the setters call. RT_LicOwner and
 * RT_Registered have no backing field and are computed from stored values, and helper methods
 * build product display strings from the OEM fields.
 */
using System.Diagnostics;
using System;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// This entity class holds information related to the license and/or the license holder.
    /// </summary>
    public class LicInfo : BaseEntity
    {

        #region Fields:

        /// <summary>
        /// Each protected field backs the property of the same name without the suffix and is
        /// hidden from debugger views, so the debugger shows the properties instead; subclasses can
        /// read or write these fields without going through SetData.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string FirstName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LastName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string MailAddress_PROP;
        /// <summary>
        /// A non-empty company takes priority over the mail address as the leading part of
        /// RT_LicOwner, and the mail address is then appended in parentheses.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Company_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int RemainingDays_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected System.DateTime ExpiresOn_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected LicenseTypes LicenseType_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Street_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ZIPCode_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string City_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Country_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Expired_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int UserLimit_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int UsersRemaining_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Features_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int WebsLimit_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int WebsMicroLimit_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int EmailInLimit_PROP;
        /// <summary>
        /// A non-empty OEM name is what IsOEM tests, what RT_LicOwner returns when there is no mail
        /// address, and the start of GetLicensedOEMProduct's result.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string OEMName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string HWID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_InternetProxy_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected System.DateTime MntUntil_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string MntVersion_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoBase_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoMNT_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoOEM_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoWebS_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoSQL_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoMail_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string InitNotes_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Initialized_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int EndUserLimit_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int EndUserRemaining_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoEndUser_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SerNoPWS_PROP;
        /// <summary>
        /// RT_Registered is derived only from whether this string is null or empty; its content is
        /// not inspected anywhere in this class.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Registered_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ActionLimit_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int OEMEditionId_PROP;
        /// <summary>
        /// Appended to the OEM name by GetLicensedOEMProduct, but only when the OEM name itself is
        /// non-empty.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string OEMEditionName_PROP;

        #endregion Fields:

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LicInfo()
        {
            // Initialize fields:
            FirstName_PROP = "";
            // Every string field starts as an empty string rather than null, so the
            // string.IsNullOrEmpty checks in the computed properties and helpers see a new
            // instance as having no mail address, no company, no OEM name and not registered.
            LastName_PROP = "";
            MailAddress_PROP = "";
            Company_PROP = "";
            // Numeric limits and counters all start at zero, so a fresh instance reports no users,
            // webs, mail inputs or actions until real values are set.
            RemainingDays_PROP = 0;
            // default(DateTime) is DateTime.MinValue, so a date that was never set compares
            // earlier than any real date.
            ExpiresOn_PROP = default(System.DateTime);
            // default of an enum is its underlying value 0, whether or not LicenseTypes declares a
            // member with that value.
            LicenseType_PROP = default(LicenseTypes);
            Street_PROP = "";
            ZIPCode_PROP = "";
            City_PROP = "";
            Country_PROP = "";
            // Expired is a separate stored flag; nothing in this class derives it from ExpiresOn
            // or RemainingDays.
            Expired_PROP = false;
            UserLimit_PROP = 0;
            UsersRemaining_PROP = 0;
            Features_PROP = "";
            WebsLimit_PROP = 0;
            WebsMicroLimit_PROP = 0;
            EmailInLimit_PROP = 0;
            OEMName_PROP = "";
            HWID_PROP = "";
            RT_InternetProxy_PROP = "";
            MntUntil_PROP = default(System.DateTime);
            MntVersion_PROP = "";
            SerNoBase_PROP = "";
            SerNoMNT_PROP = "";
            SerNoOEM_PROP = "";
            SerNoWebS_PROP = "";
            SerNoSQL_PROP = "";
            SerNoMail_PROP = "";
            InitNotes_PROP = "";
            Initialized_PROP = "";
            EndUserLimit_PROP = 0;
            EndUserRemaining_PROP = 0;
            SerNoEndUser_PROP = "";
            SerNoPWS_PROP = "";
            Registered_PROP = "";
            ActionLimit_PROP = 0;
            OEMEditionId_PROP = 0;
            OEMEditionName_PROP = "";
        }

        #region Entity Properties:

        public virtual string FirstName
        {
            get { return FirstName_PROP; }
            set
            {
                // The early return skips SetData when the value is unchanged; string == compares
                // content ordinally, so "abc" set over "abc" does nothing, while null set over ""
                // is a change and still reaches SetData.
                if (FirstName_PROP == value) { return; }
                // This requires SchemaProperties.FirstName to be filled, which happens only in the
                // full InitializeSchema pass triggered by reading Schema.
                SchemaProperties.FirstName.SetData(this, value);
            }
        }

        public virtual string LastName
        {
            get { return LastName_PROP; }
            set
            {
                if (LastName_PROP == value) { return; }
                SchemaProperties.LastName.SetData(this, value);
            }
        }

        /// <summary>
        /// Whether this is empty decides which branch RT_LicOwner takes: empty falls back to the
        /// OEM name, anything else builds an owner string around it.
        /// </summary>
        public virtual string MailAddress
        {
            get { return MailAddress_PROP; }
            set
            {
                if (MailAddress_PROP == value) { return; }
                SchemaProperties.MailAddress.SetData(this, value);
            }
        }

        /// <summary>
        /// Setting a non-empty company changes RT_LicOwner from a mail-address-led string to a
        /// company-led one.
        /// </summary>
        public virtual string Company
        {
            get { return Company_PROP; }
            set
            {
                if (Company_PROP == value) { return; }
                SchemaProperties.Company.SetData(this, value);
            }
        }

        public virtual int RemainingDays
        {
            get { return RemainingDays_PROP; }
            set
            {
                if (RemainingDays_PROP == value) { return; }
                SchemaProperties.RemainingDays.SetData(this, value);
            }
        }

        public virtual System.DateTime ExpiresOn
        {
            get { return ExpiresOn_PROP; }
            set
            {
                // DateTime == compares only the tick count, so two values that differ only in
                // DateTimeKind count as equal and SetData is skipped.
                if (ExpiresOn_PROP == value) { return; }
                SchemaProperties.ExpiresOn.SetData(this, value);
            }
        }

        public virtual LicenseTypes LicenseType
        {
            get { return LicenseType_PROP; }
            set
            {
                // Comparing enum values compares their underlying integers; the schema registers
                // this property as Int32.
                if (LicenseType_PROP == value) { return; }
                SchemaProperties.LicenseType.SetData(this, value);
            }
        }

        public virtual string Street
        {
            get { return Street_PROP; }
            set
            {
                if (Street_PROP == value) { return; }
                SchemaProperties.Street.SetData(this, value);
            }
        }

        public virtual string ZIPCode
        {
            get { return ZIPCode_PROP; }
            set
            {
                if (ZIPCode_PROP == value) { return; }
                SchemaProperties.ZIPCode.SetData(this, value);
            }
        }

        public virtual string City
        {
            get { return City_PROP; }
            set
            {
                if (City_PROP == value) { return; }
                SchemaProperties.City.SetData(this, value);
            }
        }

        /// <summary>
        /// A non-empty country is appended after the company or mail address in RT_LicOwner, before
        /// the parenthesized part.
        /// </summary>
        public virtual string Country
        {
            get { return Country_PROP; }
            set
            {
                if (Country_PROP == value) { return; }
                SchemaProperties.Country.SetData(this, value);
            }
        }

        public virtual bool Expired
        {
            get { return Expired_PROP; }
            set
            {
                if (Expired_PROP == value) { return; }
                SchemaProperties.Expired.SetData(this, value);
            }
        }

        public virtual int UserLimit
        {
            get { return UserLimit_PROP; }
            set
            {
                if (UserLimit_PROP == value) { return; }
                SchemaProperties.UserLimit.SetData(this, value);
            }
        }

        public virtual int UsersRemaining
        {
            get { return UsersRemaining_PROP; }
            set
            {
                if (UsersRemaining_PROP == value) { return; }
                SchemaProperties.UsersRemaining.SetData(this, value);
            }
        }

        public virtual string Features
        {
            get { return Features_PROP; }
            set
            {
                if (Features_PROP == value) { return; }
                SchemaProperties.Features.SetData(this, value);
            }
        }

        public virtual int WebsLimit
        {
            get { return WebsLimit_PROP; }
            set
            {
                if (WebsLimit_PROP == value) { return; }
                SchemaProperties.WebsLimit.SetData(this, value);
            }
        }

        public virtual int WebsMicroLimit
        {
            get { return WebsMicroLimit_PROP; }
            set
            {
                if (WebsMicroLimit_PROP == value) { return; }
                SchemaProperties.WebsMicroLimit.SetData(this, value);
            }
        }

        public virtual int EmailInLimit
        {
            get { return EmailInLimit_PROP; }
            set
            {
                if (EmailInLimit_PROP == value) { return; }
                SchemaProperties.EmailInLimit.SetData(this, value);
            }
        }

        /// <summary>
        /// IsOEM and the product-name helpers read this through the property, so an override of
        /// this virtual property changes their results too.
        /// </summary>
        public virtual string OEMName
        {
            get { return OEMName_PROP; }
            set
            {
                if (OEMName_PROP == value) { return; }
                SchemaProperties.OEMName.SetData(this, value);
            }
        }

        // RT_LicOwner implemented below

        public virtual string HWID
        {
            // HWID follows the same read-field, write-through-SetData pattern; nothing in this
            // class interprets its content.
            get { return HWID_PROP; }
            set
            {
                if (HWID_PROP == value) { return; }
                SchemaProperties.HWID.SetData(this, value);
            }
        }

        public virtual string RT_InternetProxy
        {
            get { return RT_InternetProxy_PROP; }
            set
            {
                if (RT_InternetProxy_PROP == value) { return; }
                SchemaProperties.RT_InternetProxy.SetData(this, value);
            }
        }

        public virtual System.DateTime MntUntil
        {
            get { return MntUntil_PROP; }
            set
            {
                if (MntUntil_PROP == value) { return; }
                SchemaProperties.MntUntil.SetData(this, value);
            }
        }

        public virtual string MntVersion
        {
            get { return MntVersion_PROP; }
            set
            {
                if (MntVersion_PROP == value) { return; }
                SchemaProperties.MntVersion.SetData(this, value);
            }
        }

        public virtual string SerNoBase
        {
            get { return SerNoBase_PROP; }
            set
            {
                if (SerNoBase_PROP == value) { return; }
                SchemaProperties.SerNoBase.SetData(this, value);
            }
        }

        public virtual string SerNoMNT
        {
            get { return SerNoMNT_PROP; }
            set
            {
                if (SerNoMNT_PROP == value) { return; }
                SchemaProperties.SerNoMNT.SetData(this, value);
            }
        }

        public virtual string SerNoOEM
        {
            get { return SerNoOEM_PROP; }
            set
            {
                if (SerNoOEM_PROP == value) { return; }
                SchemaProperties.SerNoOEM.SetData(this, value);
            }
        }

        public virtual string SerNoWebS
        {
            get { return SerNoWebS_PROP; }
            set
            {
                if (SerNoWebS_PROP == value) { return; }
                SchemaProperties.SerNoWebS.SetData(this, value);
            }
        }

        public virtual string SerNoSQL
        {
            get { return SerNoSQL_PROP; }
            set
            {
                if (SerNoSQL_PROP == value) { return; }
                SchemaProperties.SerNoSQL.SetData(this, value);
            }
        }

        public virtual string SerNoMail
        {
            get { return SerNoMail_PROP; }
            set
            {
                if (SerNoMail_PROP == value) { return; }
                SchemaProperties.SerNoMail.SetData(this, value);
            }
        }

        public virtual string InitNotes
        {
            get { return InitNotes_PROP; }
            set
            {
                if (InitNotes_PROP == value) { return; }
                SchemaProperties.InitNotes.SetData(this, value);
            }
        }

        public virtual string Initialized
        {
            get { return Initialized_PROP; }
            set
            {
                if (Initialized_PROP == value) { return; }
                SchemaProperties.Initialized.SetData(this, value);
            }
        }

        public virtual int EndUserLimit
        {
            // Like the other int properties, zero is both the constructor default and a value that
            // the equality check treats as unchanged on a fresh instance.
            get { return EndUserLimit_PROP; }
            set
            {
                if (EndUserLimit_PROP == value) { return; }
                SchemaProperties.EndUserLimit.SetData(this, value);
            }
        }

        public virtual int EndUserRemaining
        {
            get { return EndUserRemaining_PROP; }
            set
            {
                if (EndUserRemaining_PROP == value) { return; }
                SchemaProperties.EndUserRemaining.SetData(this, value);
            }
        }

        public virtual string SerNoEndUser
        {
            get { return SerNoEndUser_PROP; }
            set
            {
                if (SerNoEndUser_PROP == value) { return; }
                SchemaProperties.SerNoEndUser.SetData(this, value);
            }
        }

        public virtual string SerNoPWS
        {
            get { return SerNoPWS_PROP; }
            set
            {
                if (SerNoPWS_PROP == value) { return; }
                SchemaProperties.SerNoPWS.SetData(this, value);
            }
        }

        public virtual string Registered
        {
            // Any non-empty value here, even whitespace, makes RT_Registered return true.
            get { return Registered_PROP; }
            set
            {
                if (Registered_PROP == value) { return; }
                SchemaProperties.Registered.SetData(this, value);
            }
        }

        // RT_Registered implemented below

        public virtual int ActionLimit
        {
            get { return ActionLimit_PROP; }
            set
            {
                if (ActionLimit_PROP == value) { return; }
                SchemaProperties.ActionLimit.SetData(this, value);
            }
        }

        public virtual int OEMEditionId
        {
            get { return OEMEditionId_PROP; }
            set
            {
                if (OEMEditionId_PROP == value) { return; }
                SchemaProperties.OEMEditionId.SetData(this, value);
            }
        }

        public virtual string OEMEditionName
        {
            // Read by GetLicensedOEMProduct, which ignores it when OEMName is empty.
            get { return OEMEditionName_PROP; }
            set
            {
                if (OEMEditionName_PROP == value) { return; }
                SchemaProperties.OEMEditionName.SetData(this, value);
            }
        }

        #endregion Entity Properties:

        #region Schema Properties:

        /// <summary>
        /// The new modifier hides the base entity's nested SchemaProperties class; its static
        /// descriptors stay null until the non-partial InitializeSchema pass assigns each one.
        /// </summary>
        new public class SchemaProperties : BaseEntity.SchemaProperties
        {
            #region Virtual Schema Info:

            /// <summary>
            /// Each descriptor is shared by all instances and is the object every setter of the
            /// same name writes through.
            /// </summary>
            public static SchemaDataProperty FirstName;
            public static SchemaDataProperty LastName;
            public static SchemaDataProperty MailAddress;
            public static SchemaDataProperty Company;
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
            public static SchemaDataProperty Features;
            public static SchemaDataProperty WebsLimit;
            public static SchemaDataProperty WebsMicroLimit;
            public static SchemaDataProperty EmailInLimit;
            public static SchemaDataProperty OEMName;
            /// <summary>
            /// Descriptor for a computed property that has no backing field; it is registered like
            /// the stored ones but tagged differently in InitializeSchema.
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
            public static SchemaDataProperty Registered;
            /// <summary>
            /// Like RT_LicOwner, this descriptor exists for a property that is computed in its
            /// getter rather than stored.
            /// </summary>
            public static SchemaDataProperty RT_Registered;
            public static SchemaDataProperty ActionLimit;
            public static SchemaDataProperty OEMEditionId;
            public static SchemaDataProperty OEMEditionName;

            #endregion Virtual Schema Info:
        }

        #endregion Schema Properties:

        #region Metadata / Schema Registration:

        /// <summary>
        /// Runs in two modes: with partial true it only makes sure RawSchema exists, and with
        /// partial false it also finishes the schema and registers every property, but only while
        /// RawSchema still reports Partial.
        /// </summary>
        private static void InitializeSchema(bool @partial = true)
        {
            // The null check makes creation happen once, whichever of the static constructor or
            // the Schema getter reaches this first.
            if (RawSchema == null)
            {
                // The entity type, a default CreationDelegate, and two name strings are handed to
                // the schema; the second name comes from nameof, so it follows renames of the
                // class.
                RawSchema = new EntitySchema(typeof(LicInfo),
                                        default(EntitySchema.CreationDelegate), "licinfo", nameof(LicInfo));
            }

            // Both conditions are needed: the static constructor passes partial true and so never
            // registers properties, and once RawSchema.Partial is false the block is skipped on
            // later Schema reads.
            if (!@partial && RawSchema.Partial)
            {
                // FinishSchema receives the base entity's schema, read through its Schema getter,
                // so this schema is linked to the base before the properties below are added to
                // the returned builder s.
                var s = RawSchema.FinishSchema(BaseEntity.Schema);

                // Entity Properties:
                // ==================

                // Primitive properties:

                SchemaProperties.FirstName = s.AddDataProperty(typeof(System.String),
                                                nameof(FirstName));
                // Properties are added in the same order as the entity properties above, each with
                // its CLR type and a nameof name, so renaming a property keeps its schema name in
                // step.
                SchemaProperties.LastName = s.AddDataProperty(typeof(System.String),
                                                nameof(LastName));
                SchemaProperties.MailAddress = s.AddDataProperty(typeof(System.String),
                                                nameof(MailAddress));
                SchemaProperties.Company = s.AddDataProperty(typeof(System.String),
                                                nameof(Company));
                SchemaProperties.RemainingDays = s.AddDataProperty(typeof(System.Int32),
                                                nameof(RemainingDays));
                SchemaProperties.ExpiresOn = s.AddDataProperty(typeof(System.DateTime),
                                                nameof(ExpiresOn));
                // LicenseType is registered with Int32 even though the property type is the
                // LicenseTypes enum.
                SchemaProperties.LicenseType = s.AddDataProperty(typeof(System.Int32),
                                                nameof(LicenseType));
                SchemaProperties.Street = s.AddDataProperty(typeof(System.String),
                                                nameof(Street));
                SchemaProperties.ZIPCode = s.AddDataProperty(typeof(System.String),
                                                nameof(ZIPCode));
                SchemaProperties.City = s.AddDataProperty(typeof(System.String),
                                                nameof(City));
                SchemaProperties.Country = s.AddDataProperty(typeof(System.String),
                                                nameof(Country));
                SchemaProperties.Expired = s.AddDataProperty(typeof(System.Boolean),
                                                nameof(Expired));
                SchemaProperties.UserLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(UserLimit));
                SchemaProperties.UsersRemaining = s.AddDataProperty(typeof(System.Int32),
                                                nameof(UsersRemaining));
                SchemaProperties.Features = s.AddDataProperty(typeof(System.String),
                                                nameof(Features));
                SchemaProperties.WebsLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(WebsLimit));
                SchemaProperties.WebsMicroLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(WebsMicroLimit));
                SchemaProperties.EmailInLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(EmailInLimit));
                SchemaProperties.OEMName = s.AddDataProperty(typeof(System.String),
                                                nameof(OEMName));
                SchemaProperties.RT_LicOwner = s.AddDataProperty(typeof(System.String),
                                                nameof(RT_LicOwner));
                // RT_LicOwner gets three tags, VIRTUAL, RUNTIME and COMPUTED, which matches that
                // it has no backing field and only a getter with real logic.
                SchemaProperties.RT_LicOwner.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_LicOwner.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_LicOwner.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.HWID = s.AddDataProperty(typeof(System.String),
                                                nameof(HWID));
                SchemaProperties.RT_InternetProxy = s.AddDataProperty(typeof(System.String),
                                                nameof(RT_InternetProxy));
                SchemaProperties.MntUntil = s.AddDataProperty(typeof(System.DateTime),
                                                nameof(MntUntil));
                SchemaProperties.MntVersion = s.AddDataProperty(typeof(System.String),
                                                nameof(MntVersion));
                SchemaProperties.SerNoBase = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoBase));
                SchemaProperties.SerNoMNT = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoMNT));
                SchemaProperties.SerNoOEM = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoOEM));
                SchemaProperties.SerNoWebS = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoWebS));
                SchemaProperties.SerNoSQL = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoSQL));
                SchemaProperties.SerNoMail = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoMail));
                SchemaProperties.InitNotes = s.AddDataProperty(typeof(System.String),
                                                nameof(InitNotes));
                SchemaProperties.Initialized = s.AddDataProperty(typeof(System.String),
                                                nameof(Initialized));
                SchemaProperties.EndUserLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(EndUserLimit));
                SchemaProperties.EndUserRemaining = s.AddDataProperty(typeof(System.Int32),
                                                nameof(EndUserRemaining));
                SchemaProperties.SerNoEndUser = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoEndUser));
                SchemaProperties.SerNoPWS = s.AddDataProperty(typeof(System.String),
                                                nameof(SerNoPWS));
                SchemaProperties.Registered = s.AddDataProperty(typeof(System.String),
                                                nameof(Registered));
                // RT_Registered is registered as Boolean, matching its bool getter, and gets the
                // same three tags as RT_LicOwner below.
                SchemaProperties.RT_Registered = s.AddDataProperty(typeof(System.Boolean),
                                                nameof(RT_Registered));
                SchemaProperties.RT_Registered.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_Registered.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_Registered.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.ActionLimit = s.AddDataProperty(typeof(System.Int32),
                                                nameof(ActionLimit));
                SchemaProperties.OEMEditionId = s.AddDataProperty(typeof(System.Int32),
                                                nameof(OEMEditionId));
                SchemaProperties.OEMEditionName = s.AddDataProperty(typeof(System.String),
                                                nameof(OEMEditionName));
            }
        }

        /// <summary>
        /// Runs once per application domain before first use of the type and only creates the
        /// partial schema, leaving full registration to the first Schema read.
        /// </summary>
        static LicInfo()
        {
            InitializeSchema();
        }

        /// <summary>
        /// Internal and privately settable, so only this class assigns it, while other code in the
        /// assembly can see the schema even while it is still partial.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Every read calls InitializeSchema with partial false, so the first read performs full
        /// registration; later reads skip it as long as RawSchema.Partial is false.
        /// </summary>
        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(@partial: false);
                return RawSchema;
            }
        }

        /// <summary>
        /// The instance-level schema is the same object as the static Schema, so code holding only
        /// a BaseEntity reference also triggers full registration.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Com.JalteRix.Util.Entities.Framework.EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        /// <summary>
        /// Hides the base StaticSchema so that, through a LicInfo reference, it returns this
        /// class's schema rather than the base one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new Com.JalteRix.Util.Entities.Framework.EntitySchema StaticSchema
        { get { return Schema; } }

        #endregion Metadata / Schema Registration:

        #region Schema & Type (naming) related Properties:

        /// <summary>
        /// Owner of the License
        ///       .. computed
        /// </summary>
        public virtual string RT_LicOwner {
            get {
                // The OEM fallback does not check OEMName either, so with neither a mail address
                // nor an OEM name the result is empty or null.
                if (String.IsNullOrEmpty(MailAddress)) {
                    return OEMName; // may be null (if no OEM license)
                } else { // we have a mail address - who holds the license?
                    // build owner's name - may or may not really be used
                    string name = $"{FirstName} {LastName}";
                    // isCompany is computed once and used twice: to pick the leading part and to
                    // choose what goes in the parentheses.
                    bool isCompany = !string.IsNullOrEmpty(Company);
                    // to be returned..
                    string owner = "";
                    // With a company the mail address is not lost; it moves into the parentheses
                    // in the step below.
                    if (isCompany) {
                        owner = Company;
                    } else { // not a company - use mail address
                        owner = MailAddress;
                    }

                    #region Add Country - if available:
                    // Country is appended only when non-empty, so no dangling ", " appears; for
                    // Company "Acme" and Country "" the string stays "Acme" before the parentheses
                    // step.
                    if (!string.IsNullOrEmpty(Country)) {
                        owner += ", " + Country;
                    } 
                    #endregion Add Country - if available:

                    #region Finally, add mail address or name || alternative mail address:
                    // name is built as "{FirstName} {LastName}", so with both empty it is a single
                    // space; IsNullOrWhiteSpace is needed to skip it, where IsNullOrEmpty would
                    // append " ( )".
                    if (isCompany) {
                        // a company - note associated mail address!
                        owner += " (" + MailAddress + ")";
                    } else if (!string.IsNullOrWhiteSpace(name)) {
                        // no company, but a name, place it after the mail address!
                        owner += " (" + name + ")";
                    }
                    #endregion Finally, add mail address or name || alternative mail address:

                    // Both branches produce a non-null string here because the leading part is a
                    // mail address or company that was checked to be non-empty.
                    return owner;
                }
            }
            // The setter never stores the value; it only reports through Log.ASR.DbgAssertFormat,
            // with ToStringD naming the instance, and returns, so assignments through the property
            // or the schema have no effect.
            set {
                Log.ASR.DbgAssertFormat("Don't set LicInfo.RT_LicOwner of {0} - read-only COMPUTED property!",
                                    this.ToStringD());
            }
        }

        /// <summary>
        /// Is product Registered?
        ///       .. computed
        /// </summary>
        public virtual bool RT_Registered {
            // Examples: Registered "x" or " " gives true, "" or null gives false; the result
            // changes immediately whenever Registered changes, since nothing is cached.
            get {
                return !string.IsNullOrEmpty(Registered);
            }
            set {
                // As with RT_LicOwner, the value is discarded and only a debug assertion is
                // reported.
                Log.ASR.DbgAssertFormat("Don't set LicInfo.RT_Registered of {0} - read-only COMPUTED property!",
                                    this.ToStringD());
            }
        }
        #endregion Schema & Type (naming) related Properties:

        #region Specialized Methods:

        /// <summary>
        /// Is this an OEM license?
        /// </summary>
        /// <returns>Yes, if OEM name/information is set.</returns>
        public bool IsOEM()
        {
            // Reads the virtual OEMName property, so a whitespace-only OEM name still counts as
            // OEM.
            return ! string.IsNullOrEmpty(this.OEMName);
        }

        /// <summary>
        /// Returns the software name bound to this lic info.
        /// </summary>
        public string GetLicensedProduct()
        {
            // DisplayName is not declared in this class; when non-empty it wins over both the
            // plain and the OEM product name.
            if (!string.IsNullOrEmpty(DisplayName)) {
                return DisplayName;
            }
            else if (!IsOEM()) {
                // Without an OEM name the fixed base product name is returned with no edition or
                // OEM suffix.
                return "ScriptRunner";
            } else  {
                // Example: DisplayName empty, OEMName "Foo", OEMEditionName "Pro" gives the base
                // name followed by " for Foo Pro"; with OEMEditionName empty it ends in " for
                // Foo".
                return "ScriptRunner for " + GetLicensedOEMProduct();
            }
        }

        /// <summary>
        /// If OEM, return product name the license is to be made out for.
        /// </summary>
        public string GetLicensedOEMProduct()
        {
            // The result starts from OEMName, so for a non-OEM license it is empty or null even
            // when OEMEditionName is set.
            var prod = this.OEMName;
            // The edition is joined with a single space only when both parts are non-empty;
            // OEMName "Foo" with edition "Pro" gives "Foo Pro", and edition "" leaves "Foo".
            if (! string.IsNullOrEmpty(prod) && !string.IsNullOrEmpty(OEMEditionName)) {
                prod += " " + OEMEditionName;
            }

            // GetLicensedProduct calls this only after IsOEM returned true, so on that path prod
            // is never empty.
            return prod;
        }

        #endregion Specialized Methods:
    }
}
