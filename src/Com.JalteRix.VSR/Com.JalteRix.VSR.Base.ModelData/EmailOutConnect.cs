/*
 * Defines an outbound mail connection entity on IHostConnect with TLS, anonymous, sender and
 * CC-sender settings, plus a display string built from the host and the login. Setters skip
 * unchanged values and pass changed ones to the matching SchemaProperties descriptor's SetData
 * instead of writing the fields. Those descriptors are filled only on the first Schema read. That
 * read finishes the partial schema the static constructor registers and adds the five properties
 * on top of IHostConnect.Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Context;
using Com.JalteRix.Util.Entities.Framework.EF6;
using Com.JalteRix.Util.Base;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class EmailOutConnect : IHostConnect
	{
		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool UseTLS_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Anonymous_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool UseCredAsSender_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string Sender_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool CCSender_PROP;

		public new class SchemaProperties : IHostConnect.SchemaProperties
		{
			public static SchemaDataProperty UseTLS;
			public static SchemaDataProperty Anonymous;
			public static SchemaDataProperty UseCredAsSender;
			public static SchemaDataProperty Sender;
			public static SchemaDataProperty CCSender;
		}
		#endregion

		/// <summary>
		/// Sender starts as an empty string, so a later assignment of null counts as a change and
		/// goes to SetData.
		/// </summary>
		public EmailOutConnect() : base()
		{
			UseTLS_PROP = false;
			Anonymous_PROP = false;
			UseCredAsSender_PROP = false;
			Sender_PROP = "";
			CCSender_PROP = false;
		}

		#region Schema Section
		internal static EmailOutConnect CreateEntity()
		{
			return new EmailOutConnect();
		}

		public virtual bool UseTLS
		{
			get { return UseTLS_PROP; }
			set
			{
				if (UseTLS_PROP == value) return;
				SchemaProperties.UseTLS.SetData(this, value);
			}
		}

		public virtual bool Anonymous
		{
			get { return Anonymous_PROP; }
			set
			{
				if (Anonymous_PROP == value) return;
				SchemaProperties.Anonymous.SetData(this, value);
			}
		}

		public virtual bool UseCredAsSender
		{
			get { return UseCredAsSender_PROP; }
			set
			{
				if (UseCredAsSender_PROP == value) return;
				SchemaProperties.UseCredAsSender.SetData(this, value);
			}
		}

		public virtual string Sender
		{
			get { return Sender_PROP; }
			set
			{
				if (Sender_PROP == value) return;
				SchemaProperties.Sender.SetData(this, value);
			}
		}

		public virtual bool CCSender
		{
			get { return CCSender_PROP; }
			set
			{
				if (CCSender_PROP == value) return;
				SchemaProperties.CCSender.SetData(this, value);
			}
		}

		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null) RawSchema = new EntitySchema(typeof(EmailOutConnect),CreateEntity, "emailoutconnect", "EmailOutConnect");
			// The finishing block runs only while RawSchema reports Partial. It evaluates
			// IHostConnect.Schema before adding UseTLS, Anonymous, UseCredAsSender, Sender and
			// CCSender.
			if (!partial && RawSchema.Partial)
			{
				EntitySchema baseSchema = RawSchema.FinishSchema(IHostConnect.Schema);
				SchemaProperties.UseTLS = baseSchema.AddDataProperty(typeof(bool), "UseTLS");
				SchemaProperties.Anonymous = baseSchema.AddDataProperty(typeof(bool), "Anonymous");
				SchemaProperties.UseCredAsSender = baseSchema.AddDataProperty(typeof(bool), "UseCredAsSender");
				SchemaProperties.Sender = baseSchema.AddDataProperty(typeof(string), "Sender");
				SchemaProperties.CCSender = baseSchema.AddDataProperty(typeof(bool), "CCSender");
			}
		}

		static EmailOutConnect()
		{
			InitializeSchema();
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }
		internal static EntitySchema RawSchema { get; private set; }
		public static EntitySchema Schema
		{
			get
			{
				InitializeSchema(false);
				return RawSchema;
			}
		}
		#endregion

		public override string RT_DisplayValue
		{
			get
			{
				// A blank Host yields an empty string, so a connection without a host shows
				// nothing.
				if (string.IsNullOrWhiteSpace(Host)) return "";
				string ret = HostPort;
				// Anonymous takes precedence over a stored CredUser. With Anonymous true and
				// CredUser set, the text is HostPort followed by WellKnownStrings.AnonymousLogon
				// in brackets. The user name appears only when Anonymous is false and CredUser is
				// non-empty.
				if (Anonymous || string.IsNullOrEmpty(CredUser))
					ret += " (" + WellKnownStrings.AnonymousLogon + ")";
				else
					ret += " (" + CredUser + ")";
				return ret;
			}
		}

	}
}
