/*
 * Defines a proxy entity that parameter-side entities point back to. Its navigation properties are
 * reverse ones: ParamValueItem and ScriptParameter entities each hold a MyParamProxy link to it.
 * This type reads those links as a collection and as a single item, and can attach new ones by
 * writing that opposite link. A many-to-many reverse property to ParamQueryRef is also registered
 * in the schema. Whether the proxy is serialized on shrink depends on whether anything still
 * refers to it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class ParamProxy : Proxy
    {

    #region Schema and Repository
    #region Schema


        public ParamProxy()
        {
        }

        internal static new ParamProxy CreateEntity()
        {
            return new ParamProxy();
        }


        #region Properties

		public virtual IEnumerable<ParamValueItem> MyParamValueItems
        {
            get {
                return GetMyParamValueItems();
            }
        }
        public virtual IEnumerable<ParamValueItem> GetMyParamValueItems()
        {
            // Results come from the entities whose MyParamProxy points here, then pass through the
            // filter hook, which by default returns them unchanged.
            IEnumerable<ParamValueItem> result = NavigateN<ParamValueItem>(ParamValueItem.Schema, SchemaProperties.MyParamValueItems);
            result = FilterGetMyParamValueItems(result);
			return result;
        }
        protected virtual IEnumerable<ParamValueItem> FilterGetMyParamValueItems(IEnumerable<ParamValueItem> result)
        {
			return result;
		}


        /// <summary>
        /// Hands the item and the reverse property to AddToOpposite, so the link is recorded on the
        /// opposite side named in the schema, MyParamProxy.
        /// </summary>
        public void More_MyParamValueItems(ParamValueItem toAdd)
        {
            AddToOpposite(toAdd, SchemaProperties.MyParamValueItems);
        }

		public virtual ScriptParameter MyScriptParameter
        {
            get {
                return GetMyScriptParameter();
            }
        }
        public virtual ScriptParameter GetMyScriptParameter()
        {
            // Although this is registered as a reverse property, this side is read as a single
            // ScriptParameter through Navigate1 rather than as a collection.
            ScriptParameter result = Navigate1<ScriptParameter>(ScriptParameter.Schema, SchemaProperties.MyScriptParameter);
            result = FilterGetMyScriptParameter(result);
			return result;
        }
        protected virtual ScriptParameter FilterGetMyScriptParameter(ScriptParameter result)
        {
			return result;
		}


        public void More_MyScriptParameter(ScriptParameter toAdd)
        {
            AddToOpposite(toAdd, SchemaProperties.MyScriptParameter);
        }

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParamProxy), CreateEntity, "paramproxy", "ParamProxy");
            }

            if (!@partial && RawSchema.Partial)
            {
                var current = RawSchema.FinishSchema(Proxy.Schema);
                SchemaProperties.MyParamValueItems = current.AddNavRProperty("MyParamValueItems", Com.JalteRix.VSR.Base.ModelData.ParamValueItem.RawSchema, "MyParamProxy");
                SchemaProperties.MyScriptParameter = current.AddNavRProperty("MyScriptParameter", Com.JalteRix.VSR.Base.ModelData.ScriptParameter.RawSchema, "MyParamProxy");
                // Registered with the opposite property name MyMMInputRefs; this type declares no
                // typed accessor for it.
                SchemaProperties.MyRMParamQueryRefs = current.AddNavRMProperty("MyRMParamQueryRefs", Com.JalteRix.VSR.Base.ModelData.ParamQueryRef.RawSchema, "MyMMInputRefs");
            }
        }

        static ParamProxy()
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

        public class SchemaProperties : Proxy.SchemaProperties
        {
            public static SchemaNavRProperty MyParamValueItems;
            public static SchemaNavRProperty MyScriptParameter;
            public static SchemaNavRMProperty MyRMParamQueryRefs;
        }

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions
        /// <summary>
        /// A proxy is serialized on shrink only while associated entities exist; an unreferenced
        /// proxy returns false.
        /// </summary>
        public override bool DoSerializeOnShrink()
        {
            return HasAssociatedEntities();
        }
        #endregion Extensions

    }
}
