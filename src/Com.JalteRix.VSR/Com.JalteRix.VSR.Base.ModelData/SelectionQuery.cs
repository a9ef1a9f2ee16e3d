/*
 * Defines a selection entity with two string values, ID-based links to a UserCredentials and a
 * TargetItem, and a reverse collection of JobControl entities registered against JobControl's
 * MyQuery. Single links are read by navigating from the stored ID and written as an ID, with null
 * stored as 0. The collection is read with NavigateN and added to through More_MyJobControls. The
 * schema is created partial in the static constructor, without a creation delegate. It is finished
 * against ISelection's schema the first time Schema is read, which also fills the SchemaProperties
 * fields used by the setters and navigations.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Timers;
using Framework = Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData
{
    public class SelectionQuery : ISelection
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValParamInputs_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValInputNames_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyTargetItem_ID_PROP;

        public SelectionQuery()
            : base()
        { 
            // Both strings start empty and both links start at 0, the value the setters store for
            // null, so nothing is linked.
            ValParamInputs_PROP = "";
            ValInputNames_PROP = "";
            MyUserCredential_ID_PROP = 0;
            MyTargetItem_ID_PROP = 0;
        }

        public virtual string ValParamInputs
        {
            get { return ValParamInputs_PROP; }
            set
            {
                if (ValParamInputs_PROP == value)
                    return;
                // Only a changed value reaches SetData, and that needs the schema to be finished
                // first, because SchemaProperties.ValParamInputs starts null.
                SchemaProperties.ValParamInputs.SetData(this, value);
            }
        }

        public virtual string ValInputNames
        {
            get { return ValInputNames_PROP; }
            set
            {
                if (ValInputNames_PROP == value)
                    return;
                SchemaProperties.ValInputNames.SetData(this, value);
            }
        }

        public virtual UserCredentials MyUserCredential
        {
            get { return GetMyUserCredential(); }
            set { SetMyUserCredential(value); }
        }

        public virtual UserCredentials GetMyUserCredential()
        {
            // Resolves the credential from MyUserCredential_ID through the navigation property,
            // then passes it through the overridable filter, which returns it unchanged here.
            UserCredentials result = base.Navigate1<UserCredentials>(UserCredentials.Schema, SchemaProperties.MyUserCredential);
            result = FilterGetMyUserCredential(result);
            return result;
        }

        protected virtual UserCredentials FilterGetMyUserCredential(UserCredentials result)
        {
            return result;
        }

        public virtual void SetMyUserCredential(UserCredentials value)
        {
            // Null unlinks by storing 0; otherwise the credential's ID is stored. An unchanged ID
            // skips SetData.
            MyUserCredential_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyUserCredential_ID
        {
            get { return MyUserCredential_ID_PROP; }
            set
            {
                // The cast below requires the navigation property object to be a
                // SchemaDataProperty at run time, or InvalidCastException is thrown.
                if (MyUserCredential_ID_PROP == value)
                    return;
                ((Framework.SchemaDataProperty)SchemaProperties.MyUserCredential).SetData(this, value);
            }
        }

        public virtual TargetItem MyTargetItem
        {
            get { return GetMyTargetItem(); }
            set { SetMyTargetItem(value); }
        }

        public virtual TargetItem GetMyTargetItem()
        {
            TargetItem result = base.Navigate1<TargetItem>(TargetItem.Schema, SchemaProperties.MyTargetItem);
            result = FilterGetMyTargetItem(result);
            return result;
        }

        protected virtual TargetItem FilterGetMyTargetItem(TargetItem result)
        {
            return result;
        }

        public virtual void SetMyTargetItem(TargetItem value)
        {
            // A TargetItem with ID 3 stores 3. Passing null afterwards stores 0 and, because that
            // is a change, calls SetData.
            MyTargetItem_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyTargetItem_ID
        {
            get { return MyTargetItem_ID_PROP; }
            set
            {
                // The same cast rule as for MyUserCredential_ID applies to the MyTargetItem
                // property object below.
                if (MyTargetItem_ID_PROP == value)
                    return;
                ((Framework.SchemaDataProperty)SchemaProperties.MyTargetItem).SetData(this, value);
            }
        }

        /// <summary>
        /// Read-only, with no setter, so entries are added through More_MyJobControls.
        /// </summary>
        public virtual IEnumerable<JobControl> MyJobControls
        {
            get { return GetMyJobControls(); }
        }

        public virtual IEnumerable<JobControl> GetMyJobControls()
        {
            // NavigateN uses the reverse property registered against JobControl's MyQuery and
            // returns a sequence, which the overridable filter may replace.
            IEnumerable<JobControl> result = base.NavigateN<JobControl>(JobControl.Schema, SchemaProperties.MyJobControls);
            result = FilterGetMyJobControls(result);
            return result;
        }

        protected virtual IEnumerable<JobControl> FilterGetMyJobControls(IEnumerable<JobControl> result)
        {
            return result;
        }

        /// <summary>
        /// Passes the JobControl and the reverse property to AddToOpposite. The method is not
        /// virtual, so subclasses cannot change it, unlike the filter methods.
        /// </summary>
        public void More_MyJobControls(JobControl toAdd)
        {
            AddToOpposite(toAdd, SchemaProperties.MyJobControls);
        }

        internal static Framework.EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true)
        {
            // No creation delegate is passed, unlike in SQLConnect, SRXParam and SRXRequest, and
            // this class has no CreateEntity.
            if (RawSchema == null)
                RawSchema = new Framework.EntitySchema(typeof(SelectionQuery), null, "selectionquery", "SelectionQuery");
            if (!partial && RawSchema.Partial)  // double check incase of concurrency
            {
                Framework.EntitySchema mySchema = RawSchema.FinishSchema(ISelection.Schema);
                SchemaProperties.ValParamInputs = mySchema.AddDataProperty(typeof(string), "ValParamInputs");
                SchemaProperties.ValInputNames = mySchema.AddDataProperty(typeof(string), "ValInputNames");
                SchemaProperties.MyUserCredential = mySchema.AddNavLProperty("MyUserCredential", UserCredentials.RawSchema, "MyUserCredential_ID_PROP");
                SchemaProperties.MyTargetItem = mySchema.AddNavLProperty("MyTargetItem", TargetItem.RawSchema, "MyTargetItem_ID_PROP");
                // The reverse link names JobControl's MyQuery rather than a field of this class,
                // so it has no backing ID field here.
                SchemaProperties.MyJobControls = mySchema.AddNavRProperty("MyJobControls", JobControl.RawSchema, "MyQuery");
            }
        }

        static SelectionQuery()
        {
            // Creates only the partial schema; the five properties are registered when Schema is
            // first read.
            InitializeSchema(true);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Framework.EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Framework.EntitySchema StaticSchema { get { return Schema; } }

        public static Framework.EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        public class SchemaProperties : ISelection.SchemaProperties
        {
            public static Framework.SchemaDataProperty ValParamInputs;
            public static Framework.SchemaDataProperty ValInputNames;
            public static Framework.SchemaNavLProperty MyUserCredential;
            public static Framework.SchemaNavLProperty MyTargetItem;
            public static Framework.SchemaNavRProperty MyJobControls;
        };
    }
}
