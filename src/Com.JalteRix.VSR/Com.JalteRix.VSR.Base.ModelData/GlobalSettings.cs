/*
 * Defines a settings entity on BaseEntity. It holds the UI language, support contact details, an
 * external-database flag, several REG-prefixed values and a password-server choice. Each setter
 * returns early for an unchanged value and otherwise calls SetData on a static SchemaProperties
 * descriptor instead of writing its backing field. The static constructor only creates a partial
 * schema, and the first Schema read finishes it on BaseEntity.Schema and assigns all ten
 * descriptors, so that read has to come before any setter receives a new value. PasswordServer is
 * the one enum-typed property, and it is registered in the schema as an int.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Context;
using Com.JalteRix.Util.Entities.Framework.EF6;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class GlobalSettings : BaseEntity
	{
		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string REGScriptMgr_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string UILanguage_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SupportWebAddress_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SupportMailAddress_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SupportPhoneNumber_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool UseExtDB_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string REGImportModules_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string REGInternetProxy_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool REGArchiveISECheckIn_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected PwdServer PasswordServer_PROP;

		public new class SchemaProperties : BaseEntity.SchemaProperties
		{
			public static SchemaDataProperty REGScriptMgr;
			public static SchemaDataProperty UILanguage;
			public static SchemaDataProperty SupportWebAddress;
			public static SchemaDataProperty SupportMailAddress;
			public static SchemaDataProperty SupportPhoneNumber;
			public static SchemaDataProperty UseExtDB;
			public static SchemaDataProperty REGImportModules;
			public static SchemaDataProperty REGInternetProxy;
			public static SchemaDataProperty REGArchiveISECheckIn;
			public static SchemaDataProperty PasswordServer;
		}
		#endregion

		/// <summary>
		/// Every string starts empty, both flags start false and PasswordServer starts at
		/// PwdServer.None, so a new settings entity holds no null values.
		/// </summary>
		public GlobalSettings() : base()
		{
			REGScriptMgr_PROP = "";
			UILanguage_PROP = "";
			SupportWebAddress_PROP = "";
			SupportMailAddress_PROP = "";
			SupportPhoneNumber_PROP = "";
			UseExtDB_PROP = false;
			REGImportModules_PROP = "";
			REGInternetProxy_PROP = "";
			REGArchiveISECheckIn_PROP = false;
			PasswordServer_PROP = PwdServer.None;
		}

		#region Schema Section
		internal static GlobalSettings CreateEntity()
		{
			return new GlobalSettings();
		}

		/// <summary>
		/// Strings compare by value with ==, so setting the same text again is skipped. Null and
		/// empty are different values, so assigning null over the empty default still reaches
		/// SetData.
		/// </summary>
		public virtual string REGScriptMgr
		{
			get { return REGScriptMgr_PROP; }
			set
			{
				if (REGScriptMgr_PROP == value) return;
				SchemaProperties.REGScriptMgr.SetData(this, value);
			}
		}

		public virtual string UILanguage
		{
			get { return UILanguage_PROP; }
			set
			{
				if (UILanguage_PROP == value) return;
				SchemaProperties.UILanguage.SetData(this, value);
			}
		}

		public virtual string SupportWebAddress
		{
			get { return SupportWebAddress_PROP; }
			set
			{
				if (SupportWebAddress_PROP == value) return;
				SchemaProperties.SupportWebAddress.SetData(this, value);
			}
		}

		public virtual string SupportMailAddress
		{
			get { return SupportMailAddress_PROP; }
			set
			{
				if (SupportMailAddress_PROP == value) return;
				SchemaProperties.SupportMailAddress.SetData(this, value);
			}
		}

		public virtual string SupportPhoneNumber
		{
			get { return SupportPhoneNumber_PROP; }
			set
			{
				if (SupportPhoneNumber_PROP == value) return;
				SchemaProperties.SupportPhoneNumber.SetData(this, value);
			}
		}

		public virtual bool UseExtDB
		{
			get { return UseExtDB_PROP; }
			set
			{
				if (UseExtDB_PROP == value) return;
				SchemaProperties.UseExtDB.SetData(this, value);
			}
		}

		public virtual string REGImportModules
		{
			get { return REGImportModules_PROP; }
			set
			{
				if (REGImportModules_PROP == value) return;
				SchemaProperties.REGImportModules.SetData(this, value);
			}
		}

		public virtual string REGInternetProxy
		{
			get { return REGInternetProxy_PROP; }
			set
			{
				if (REGInternetProxy_PROP == value) return;
				SchemaProperties.REGInternetProxy.SetData(this, value);
			}
		}

		public virtual bool REGArchiveISECheckIn
		{
			get { return REGArchiveISECheckIn_PROP; }
			set
			{
				if (REGArchiveISECheckIn_PROP == value) return;
				SchemaProperties.REGArchiveISECheckIn.SetData(this, value);
			}
		}

		/// <summary>
		/// The comparison is on the enum value. Assigning the same PwdServer member returns before
		/// SetData, and a different one passes the enum to a descriptor registered as int.
		/// </summary>
		public virtual PwdServer PasswordServer
		{
			get { return PasswordServer_PROP; }
			set
			{
				if (PasswordServer_PROP == value) return;
				SchemaProperties.PasswordServer.SetData(this, value);
			}
		}

		/// <summary>
		/// The static constructor calls this once with the default partial true, which only creates
		/// RawSchema. Every Schema read calls it again with false, which finishes the schema and
		/// registers the descriptors while RawSchema reports Partial.
		/// </summary>
		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null) RawSchema = new EntitySchema(typeof(GlobalSettings),CreateEntity, "globalsettings", "GlobalSettings");
			if (!partial && RawSchema.Partial)
			{
				EntitySchema baseSchema = RawSchema.FinishSchema(BaseEntity.Schema);
				SchemaProperties.REGScriptMgr = baseSchema.AddDataProperty(typeof(string), "REGScriptMgr");
				SchemaProperties.UILanguage = baseSchema.AddDataProperty(typeof(string), "UILanguage");
				SchemaProperties.SupportWebAddress = baseSchema.AddDataProperty(typeof(string), "SupportWebAddress");
				SchemaProperties.SupportMailAddress = baseSchema.AddDataProperty(typeof(string), "SupportMailAddress");
				SchemaProperties.SupportPhoneNumber = baseSchema.AddDataProperty(typeof(string), "SupportPhoneNumber");
				SchemaProperties.UseExtDB = baseSchema.AddDataProperty(typeof(bool), "UseExtDB");
				SchemaProperties.REGImportModules = baseSchema.AddDataProperty(typeof(string), "REGImportModules");
				SchemaProperties.REGInternetProxy = baseSchema.AddDataProperty(typeof(string), "REGInternetProxy");
				SchemaProperties.REGArchiveISECheckIn = baseSchema.AddDataProperty(typeof(bool), "REGArchiveISECheckIn");
				// Registered with typeof(int) rather than typeof(PwdServer), so the schema
				// describes PasswordServer by its integer form.
				SchemaProperties.PasswordServer = baseSchema.AddDataProperty(typeof(int), "PasswordServer");
			}
		}

		static GlobalSettings()
		{
			InitializeSchema();
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }
		internal static EntitySchema RawSchema { get; private set; }
		/// <summary>
		/// This getter has a side effect: the first read builds the descriptors, so reading
		/// VirtualSchema or StaticSchema completes the schema as well.
		/// </summary>
		public static EntitySchema Schema
		{
			get
			{
				InitializeSchema(false);
				return RawSchema;
			}
		}
		#endregion


	}
}
