/*
 * Defines an inbound mail connection entity on top of IHostConnect. It adds folder and marker
 * settings, RT_LicCount, ActionFromSubject and IdleMinutes, plus a one-line display summary. Each
 * setter ignores an unchanged value and otherwise routes the new one through a static
 * SchemaProperties descriptor. The descriptors are set up in two steps: the static constructor
 * only registers a partial schema, and the first read of Schema finishes it on IHostConnect.Schema
 * and assigns all seven. Schema therefore has to be read before any setter is given a changed
 * value.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Context;
using Com.JalteRix.Util.Entities.Framework.EF6;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class EmailInConnect : IHostConnect
	{
		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_LicCount_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string DoneFolder_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool DoneMarker_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string InFolder_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string InMarker_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool ActionFromSubject_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int IdleMinutes_PROP;

		public new class SchemaProperties : IHostConnect.SchemaProperties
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

		/// <summary>
		/// Backing fields start as empty strings, false and zero rather than null, so the setters'
		/// equality checks on a fresh entity compare against these defaults.
		/// </summary>
		public EmailInConnect() : base()
		{
			RT_LicCount_PROP = 0;
			DoneFolder_PROP = "";
			DoneMarker_PROP = false;
			InFolder_PROP = "";
			InMarker_PROP = "";
			ActionFromSubject_PROP = false;
			IdleMinutes_PROP = 0;
		}

		#region Schema Section
		internal static EmailInConnect CreateEntity()
		{
			return new EmailInConnect();
		}

		public virtual int RT_LicCount
		{
			get { return RT_LicCount_PROP; }
			set
			{
				// An unchanged value returns before SetData. The setter never assigns
				// RT_LicCount_PROP itself but hands the value to the descriptor's SetData, and
				// every setter below follows the same pattern.
				if (RT_LicCount_PROP == value) return;
				SchemaProperties.RT_LicCount.SetData(this, value);
			}
		}

		public virtual string DoneFolder
		{
			get { return DoneFolder_PROP; }
			set
			{
				if (DoneFolder_PROP == value) return;
				SchemaProperties.DoneFolder.SetData(this, value);
			}
		}

		public virtual bool DoneMarker
		{
			get { return DoneMarker_PROP; }
			set
			{
				if (DoneMarker_PROP == value) return;
				SchemaProperties.DoneMarker.SetData(this, value);
			}
		}

		public virtual string InFolder
		{
			get { return InFolder_PROP; }
			set
			{
				if (InFolder_PROP == value) return;
				SchemaProperties.InFolder.SetData(this, value);
			}
		}

		public virtual string InMarker
		{
			get { return InMarker_PROP; }
			set
			{
				if (InMarker_PROP == value) return;
				SchemaProperties.InMarker.SetData(this, value);
			}
		}

		public virtual bool ActionFromSubject
		{
			get { return ActionFromSubject_PROP; }
			set
			{
				if (ActionFromSubject_PROP == value) return;
				SchemaProperties.ActionFromSubject.SetData(this, value);
			}
		}

		public virtual int IdleMinutes
		{
			get { return IdleMinutes_PROP; }
			set
			{
				if (IdleMinutes_PROP == value) return;
				SchemaProperties.IdleMinutes.SetData(this, value);
			}
		}

		/// <summary>
		/// With the default partial true, this only creates RawSchema once, passing CreateEntity as
		/// the factory along with the two names. With partial false, and while RawSchema still
		/// reports Partial, it also finishes the schema and assigns every SchemaProperties
		/// descriptor.
		/// </summary>
		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null) RawSchema = new EntitySchema(typeof(EmailInConnect),CreateEntity, "emailinconnect", "EmailInConnect");
			if (!partial && RawSchema.Partial)
			{
				// IHostConnect.Schema is evaluated as the argument, so the base type's Schema
				// getter runs before this type adds its own properties.
				EntitySchema baseSchema = RawSchema.FinishSchema(IHostConnect.Schema);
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
		/// Builds only the partial schema; the finishing step waits for the first Schema read.
		/// </summary>
		static EmailInConnect()
		{
			InitializeSchema();
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }
		internal static EntitySchema RawSchema { get; private set; }
		/// <summary>
		/// Every read calls InitializeSchema(false), so VirtualSchema and StaticSchema, which both
		/// return Schema, also complete the schema.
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

		/// <summary>
		/// A blank or whitespace Host gives an empty string. Otherwise the result is HostPort, then
		/// the user in brackets ("-" when CredUser is empty), then inPath-&gt;outPath. The in side
		/// is INBOX plus an optional "/InFolder", and the out side is INBOX/DoneFolder, or DELETE
		/// when DoneFolder is empty. Example: InFolder "Orders" with empty DoneFolder and CredUser
		/// gives "HostPort (-) INBOX/Orders-&gt;DELETE".
		/// </summary>
		public override string RT_DisplayValue
		{
			get
			{
				if (string.IsNullOrWhiteSpace(Host)) return "";
				string inPath = "INBOX";
				if (!string.IsNullOrEmpty(InFolder)) inPath += "/" + InFolder;
				string outPath = "DELETE";
				if (!string.IsNullOrEmpty(DoneFolder)) outPath = "INBOX/" + DoneFolder;
				string path = inPath + "->" + outPath;
				string user = string.IsNullOrEmpty(CredUser) ? "-" : CredUser;
				string ret = string.Format("{0} ({1}) {2}", HostPort, user, path);
				return ret;
			}
		}
	}
}
