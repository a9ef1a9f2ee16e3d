/*
 * Defines an inbound mail instance entity over IConnectInstance with one extra string,
 * SourceEmail, which it also returns as RT_Source. The static constructor registers a partial
 * schema, and the first Schema read finishes it on IConnectInstance.Schema and creates the
 * SourceEmail descriptor. The setter relies on that descriptor, so Schema must have been read
 * before it is given a changed value.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Context;
using Com.JalteRix.Util.Entities.Framework.EF6;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class EmailInInstance : IConnectInstance
	{
		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SourceEmail_PROP;

		public new class SchemaProperties : IConnectInstance.SchemaProperties
		{
			public static SchemaDataProperty SourceEmail;
		}
		#endregion

		public EmailInInstance() : base()
		{
			// Starts empty rather than null, so RT_Source on a new instance returns an empty
			// string.
			SourceEmail_PROP = "";
		}

		#region Schema Section
		internal static EmailInInstance CreateEntity()
		{
			return new EmailInInstance();
		}

		public virtual string SourceEmail
		{
			get { return SourceEmail_PROP; }
			set
			{
				if (SourceEmail_PROP == value) return;
				SchemaProperties.SourceEmail.SetData(this, value);
			}
		}

		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null) RawSchema = new EntitySchema(typeof(EmailInInstance),CreateEntity, "emailininstance", "EmailInInstance");
			if (!partial && RawSchema.Partial)
			{
				EntitySchema baseSchema = RawSchema.FinishSchema(IConnectInstance.Schema);
				SchemaProperties.SourceEmail = baseSchema.AddDataProperty(typeof(string), "SourceEmail");
			}
		}

		static EmailInInstance()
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

		/// <summary>
		/// Maps the base type's RT_Source to SourceEmail, so code reading it through an
		/// IConnectInstance reference gets this value.
		/// </summary>
		public override string RT_Source { get { return SourceEmail; } }

	}
}
