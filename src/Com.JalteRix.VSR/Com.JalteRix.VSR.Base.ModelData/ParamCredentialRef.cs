/*
 * Defines a parameter value that refers to a user credential both by link and by name. The link is
 * held as a numeric ID, with 0 meaning none, behind a navigation property, and the linked
 * credential's CredManKey is mirrored into the CredName data property. Writes by string resolve
 * the key to a credential in the entity context through GetValueCred, then SetCredentialValue
 * stores both the link and the name. RT_StringVal reads the live link unless the instance is a
 * zombie, in which case it returns the stored CredName.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class ParamCredentialRef : ParamValueItemImpl
    {

    #region Schema and Repository
    #region Schema


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CredName_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP = 0;

        public ParamCredentialRef()
        {
        }

        internal static new ParamCredentialRef CreateEntity()
        {
            return new ParamCredentialRef();
        }


        #region Properties

		public virtual string CredName
		{   
            get { return CredName_PROP; }
            set
            {
                if (CredName_PROP == value) return;
                SchemaProperties.CredName.SetData(this, value);
            }
		}

		public virtual UserCredentials MyUserCredential
        {
            get {
                return GetMyUserCredential();
            }
            set { SetMyUserCredential(value); }
        }
        public virtual UserCredentials GetMyUserCredential()
        {
            UserCredentials result = Navigate1<UserCredentials>(UserCredentials.Schema, SchemaProperties.MyUserCredential);
            result = FilterGetMyUserCredential(result);
			return result;
        }
        protected virtual UserCredentials FilterGetMyUserCredential(UserCredentials result)
        {
			return result;
		}


        public virtual void SetMyUserCredential(UserCredentials value)
        {
            // Null maps to ID 0, so clearing the credential looks the same as the backing field's
            // default.
            MyUserCredential_ID = value == null ? 0 : value.ID;
        }
		public virtual long MyUserCredential_ID
		{   
            get { return MyUserCredential_ID_PROP; }
            set
            {
                if (MyUserCredential_ID_PROP == value) return;
                SchemaProperties.MyUserCredential.SetData(this, value);
            }
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParamCredentialRef), CreateEntity, "paramcredentialref", "ParamCredentialRef");
            }

            if (!@partial && RawSchema.Partial)
            {
                var current = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
                SchemaProperties.CredName = current.AddDataProperty(typeof(string), "CredName");
                // The navigation property is bound to the ID backing field by name; this string
                // must match that field's name.
                SchemaProperties.MyUserCredential = current.AddNavLProperty("MyUserCredential", Com.JalteRix.VSR.Base.ModelData.UserCredentials.RawSchema, "MyUserCredential_ID_PROP");
            }
        }

        static ParamCredentialRef()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        public class SchemaProperties : ParamValueItemImpl.SchemaProperties
        {
            public static SchemaDataProperty CredName;
            public static SchemaNavLProperty MyUserCredential;
        }

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions
        /// <summary>
        /// Refreshes CredName from the linked credential after the base computation. A zombie
        /// instance or a missing credential leaves the stored name as it is.
        /// </summary>
        public override void SetComputedProps()
        {
            base.SetComputedProps();

            if (!this.IsZombie())
            {
                var cred = MyUserCredential;
                if (cred != null)
                    CredName = cred.CredManKey;
            }
        }
        public override String RT_StringVal
        {
            get {
                // A zombie returns the stored CredName without following the link. A live instance
                // with no linked credential yields an empty string.
                if (IsZombie())
                {
                    return CredName;
                }
                else
                {
                    var cred = MyUserCredential;
                    return (cred != null) ? cred.CredManKey : string.Empty;
                }
            }
            set { SetStringValue(value); }
        }

        public override void SetStringValue(string newValue)
        {
            EntityContext ctx;
            // When IsZombieOrGetContext reports a zombie, nothing changes: the attempt is reported
            // through the debug-assert logger and the method returns.
            if (this.IsZombieOrGetContext(out ctx))
            {
                Log.ASR.DbgAssertFormat("!!!Can't update the credential reference '{0}' for zombie instance: {1}", newValue, this.ToStringD());
                return;
            }
            SetStringValue(ctx, newValue);
        }

        public void SetStringValue(EntityContext ctx, String credref)
        {
            // Null or empty clears both the link and CredName.
            if (string.IsNullOrEmpty(credref))
            {
                SetCredentialValue(null);
                return;
            }
            UserCredentials c = GetValueCred(ctx, credref);
            // An unknown key is logged and then still passed on as null, so the old link is
            // cleared rather than kept. For example, with key 'X' and no match, the ID becomes 0
            // and CredName becomes empty.
            if (c == null) {
                Log.ASR.WarnFormat("Can't set {0} to value '{1}' - UserCredential does not exist!", this, credref);
            }
            SetCredentialValue(c);
        }

        public void SetCredentialValue(UserCredentials creds)
        {
            // A credential flagged NoExport is refused and treated as null, so the reference is
            // cleared rather than left on the old credential.
            if (creds != null && creds.NoExport)
            {
                Log.ASR.WarnFormat("Can't set {0} to value '{1}' - UserCredential does not allow parameter export!", this, creds.CredManKey);
                creds = null;
            }
            SetMyUserCredential(creds);
            // CredName is rewritten right after the link, so after this call both name the same
            // credential or both are empty.
            CredName = creds == null ? "" : creds.CredManKey;
        }

        public static UserCredentials GetValueCred(EntityContext ctx, string credmankey)
        {
            if (string.IsNullOrEmpty(credmankey)) return null;
            // Matches CredManKey case-insensitively under the invariant culture, so 'Key' and
            // 'KEY' find the same credential. The query is lazy and is enumerated again by each
            // Count call below.
            var creds = ctx.GetEntities<UserCredentials>(false).Where(c => credmankey.Equals(c.CredManKey, StringComparison.InvariantCultureIgnoreCase));
            // With several matches, the first one in enumeration order is returned; duplicates are
            // only logged.
            UserCredentials cred = creds.FirstOrDefault();
            if (cred != null)
            {
                if (cred.StoreMode != PwdSource.PwdServer)
                {
                    Log.ASR.DbgAssertFormat(creds.Count() <= 1, "Unexpected {0} UserCredentials instances for key '{1}'!", creds.Count(), credmankey);
                }
                else
                {
                    Log.ASR.WarnFormat("Unexpeected {0} UserCredentials instances for key '{1}'!", creds.Count(), credmankey);
                }
            }
            return cred;
        }

        #endregion Extensions

    }
}
