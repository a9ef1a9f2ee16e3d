/*
 * A script sequence entity links to scripts through proxy entities and to action items. It derives
 * computed ID lists from those links. SetComputedProps follows each proxy to its script and
 * gathers the scripts' parameters into one set with unique names. It then serializes both lists
 * into the ScriptSpec fields that the base call has just cleared. The schema is built in two
 * steps: the static constructor only creates the raw schema, and the first read of Schema finishes
 * it on top of ScriptSpec.Schema and fills the SchemaProperties fields, which stay null until
 * then.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelFramework;

namespace Com.JalteRix.VSR.Base.ModelData
{
	#region CLASS: ScriptSequence
	public class ScriptSequence : ScriptSpec
	{
		#region INSTANTIATION

		public ScriptSequence()
		{
		}

		internal static ScriptSequence CreateEntity() { return new ScriptSequence(); }

		#endregion

		#region CLASS MEMBERS

		#region CLASS Navigator-PROPS

		#region NAV-MN: MyMNScriptProxies

		public virtual IEnumerable<ScriptProxy> MyMNScriptProxies
		{
			get { return GetMyMNScriptProxies(); }
		}

		/// <summary>
		/// Reads the many-to-many link through the MyMNScriptProxies schema property and hands the
		/// result to the filter hook, which returns it unchanged here so a subclass can narrow or
		/// reorder it.
		/// </summary>
		public virtual IEnumerable<ScriptProxy> GetMyMNScriptProxies()
		{
			IEnumerable<ScriptProxy> result = NavigateN<ScriptProxy>(
				ScriptProxy.Schema, SchemaProperties.MyMNScriptProxies);
			result = FilterGetMyMNScriptProxies(result);
			return result;
		}

		protected virtual IEnumerable<ScriptProxy> FilterGetMyMNScriptProxies(IEnumerable<ScriptProxy> result)
		{
			return result;
		}
		#endregion

		#region NAV-R: MyActions

		public virtual IEnumerable<ActionContextItem> MyActions
		{
			get { return GetMyActions(); }
		}

		public virtual IEnumerable<ActionContextItem> GetMyActions()
		{
			IEnumerable<ActionContextItem> result = NavigateN<ActionContextItem>(
				ActionContextItem.Schema, SchemaProperties.MyActions);
			result = FilterGetMyActions(result);
			return result;
		}

		protected virtual IEnumerable<ActionContextItem> FilterGetMyActions(IEnumerable<ActionContextItem> result)
		{
			return result;
		}

		/// <summary>
		/// Add a ActionContextItem in the MyActions navigator property, and 
		/// sets at the same time the opposite navigator property MyScriptSequence of that ActionContextItem.
		/// </summary>
		/// <param name="toAdd">must be a member of the same Library as this ScriptSequence</param>
		public void More_MyActions(ActionContextItem toAdd)
		{
			AddToOpposite(toAdd, SchemaProperties.MyActions);
		}
		#endregion

		#endregion

		#region SchemaProperties

		public new class SchemaProperties : ScriptSpec.SchemaProperties
		{
			public static SchemaNavMNProperty MyMNScriptProxies;
			public static SchemaNavRProperty MyActions;
		}

		#endregion

		/// <summary>
		/// The static constructor calls this with partial true, which only creates RawSchema; the
		/// Schema getter calls it with partial false, and the Partial check lets the finishing
		/// block run only while the schema is still partial.
		/// </summary>
		static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
				RawSchema = new EntitySchema(typeof(ScriptSequence), CreateEntity, "scriptsequence", "ScriptSequence");

			if (partial == false && RawSchema.Partial)
			{
				EntitySchema schemaBase = RawSchema.FinishSchema(ScriptSpec.Schema);

				// NAV-MN-Properties
				SchemaProperties.MyMNScriptProxies = schemaBase.AddNavMNProperty("MyMNScriptProxies", ScriptProxy.RawSchema, 
					MNScriptSequence.RawSchema, true);

				// NAV-R-Properties
				SchemaProperties.MyActions = schemaBase.AddNavRProperty("MyActions", ActionContextItem.RawSchema, "MyScriptSequence");
				}
		}

		static ScriptSequence()
		{
			InitializeSchema();
		}

		internal static new EntitySchema RawSchema { get; private set; }

		public static new EntitySchema Schema
		{
			get
			{
				InitializeSchema(partial:false);
				return RawSchema;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }

		#region COMPUTED Properties

		public override void SetComputedProps()
		{
			base.SetComputedProps();			// *** do not delete ***

			// RT_IDLIST_ScriptIDs:= 1..n list of id; serialized as 1: "id,#ik,#ki..."
			IEnumerable<ScriptRef> scripts = _GetScripts();
			// This must follow the base call, because ScriptSpec.SetComputedProps resets both ID
			// lists to empty; in the other order the base would erase what is computed here.
			RT_IDLIST_ScriptIDs = IDList.ToSerializedIDs(scripts, true);

			// RT_IDLIST_ParamIDs:= 1..n list of id; serialized as 1: "id,#ik,#ki..."
			// (the _ordered_ list of names of used ScriptParameter - @see GetMyScriptParameters())
			IEnumerable<ScriptParameter> parameters = _CollectScriptParameters(scripts);
			// The second argument becomes false when the param-ID property carries the ORDERED or
			// NOVALIDATE tag; GetTag defaults both checks to false, so an untagged property passes
			// true, like the script list.
			bool resolveIDs =
				SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.ORDERED, false) == true ||
				SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.NOVALIDATE, false) == true;
			RT_IDLIST_ParamIDs = IDList.ToSerializedIDs(parameters, !resolveIDs);
		}
		#endregion COMPUTED Properties

		// performs internal ordering of the parameters - ordering for the overall Sequence!
		protected override IEnumerable<ScriptParameter> FilterGetMyScriptParameters(IEnumerable<ScriptParameter> result)
		{
			// Sorts by each parameter's Order with LINQ OrderBy, which is stable, so parameters
			// with equal Order keep the order the base filter gave them.
			return base.FilterGetMyScriptParameters(result).OrderBy(p => p.Order);
		}

		/// <summary>
		/// Skips proxies whose GetMyScript returns null, so such a proxy adds neither a script ID
		/// nor parameters; the list follows the order in which the proxies are enumerated.
		/// </summary>
		IEnumerable<ScriptRef> _GetScripts()
		{
			var list = new List<ScriptRef>();
			foreach (ScriptProxy proxy in GetMyMNScriptProxies())
			{
				ScriptRef script = proxy.GetMyScript();
				if (script != null)
					list.Add(script);
			}
			return list;
		}

		static IEnumerable<ScriptParameter> _CollectScriptParameters(IEnumerable<ScriptRef> list)
		{
			// Keys compare case-insensitively under the current culture, so "Host" and "host"
			// count as one parameter.
			var uniques = new Dictionary<string, ScriptParameter>(StringComparer.CurrentCultureIgnoreCase);
			foreach (ScriptRef script in list)
			{
				List<ScriptParameter> parameters = script.GetMyScriptParameters().ToList();	// *** do not delete the .ToList() ***
				foreach (ScriptParameter param in parameters)
				{
					// unique by name
					string key = param.Name;

					// The indexer overwrites, so when two scripts define the same name the later
					// script's parameter wins: scripts A then B, both with "Host", leave B's. A
					// null Name makes the dictionary throw ArgumentNullException.
					uniques[key] = param;
				}
			}

			return uniques.Values;
		}

		/// <summary>
		/// Replaces the ScriptSpec navigation: the sequence's parameters are those of its linked
		/// scripts, deduplicated by name, and are not reached through its own MyScriptParameters
		/// property.
		/// </summary>
		public override IEnumerable<ScriptParameter> GetMyScriptParameters()
		{
			IEnumerable<ScriptRef> list = _GetScripts();
			return _CollectScriptParameters(list);
		}

		#endregion
	}
	#endregion CLASS: ScriptSequence
}
