namespace Com.JalteRix.VSR.Base.ModelData
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;

/// <summary>
/// <see cref="TargetItem"/> -- 
/// SRX uses a common TargetItem to represent either a source or a target in the most general universal
/// terms.
/// 
/// A TargetItem hierarchically owns a set of variables, reachable through MyTargetVariables.
/// </summary>
public class TargetItem : BaseOwnedEntity, IOwner, IIDListTags
{
    #region Declarations

    #region // begin attributes

    /// <summary>
    /// <see cref="IDLIST_Tags_PROP"/>
    /// </summary>
    /// <remarks>IDLIST - special handling as a list of IDs built/updated by SerializeIDs.</remarks>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string IDLIST_Tags_PROP;

    /// <summary>
    /// <see cref="RT_LIST_TagNames_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_LIST_TagNames_PROP;

    /// <summary>
    /// <see cref="SRXRemotingURI_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string SRXRemotingURI_PROP;

    /// <summary>
    /// <see cref="SRXRemotingCred_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string SRXRemotingCred_PROP;

    /// <summary>
    /// <see cref="Owner_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Owner_PROP;

    /// <summary>
    /// <see cref="SessionOptionsINI_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string SessionOptionsINI_PROP;

    /// <summary>
    /// <see cref="MyDefaultUserCredential_ID_PROP"/>
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyDefaultUserCredential_ID_PROP;

    /// <summary>
    /// These static descriptors stay null until Schema (not RawSchema) has been read once. The
    /// property setters and navigation methods dereference them, so code touching a TargetItem
    /// relies on that first read having happened.
    /// </summary>
    public class SchemaProperties : Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity.SchemaProperties
    {
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @IDLIST_Tags;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @RT_LIST_TagNames;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @RT_IDLIST_Actions;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @Category;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @RT_CredName;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @RT_DisplayValue;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @SRXRemotingURI;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @SRXRemotingCred;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @Owner;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @SessionOptionsINI;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @TargetKind;
        public static Com.JalteRix.Util.Entities.Framework.SchemaDataProperty @LocalKind;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavRProperty @MyTargetVariables;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavRProperty @MyJobControls;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavMNProperty @MyMNActions;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavLProperty @MyDefaultUserCredential;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavMNProperty @MyContainers;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavRProperty @MySelectionQueries;
        public static Com.JalteRix.Util.Entities.Framework.SchemaNavRProperty @MySRXRequests;
        /// <summary>public constructor for use by derived classes to create instance.</summary>
        public SchemaProperties() { }
    }  // end of nested public class SchemaProperties
    #endregion // end attributes

    #endregion Declarations

    #region Construct

    /// <summary>
    /// Construct a new (empty & blank) <see cref="TargetItem"/> object using defaults and initializers
    /// described in TargetItem's schema description.
    /// </summary>
    public TargetItem()
    {
        // Strings start as "" rather than null, so the getters of a new instance never return
        // null. The equality checks in the setters therefore compare against "".
        IDLIST_Tags_PROP = "";
        RT_LIST_TagNames_PROP = "";
        SRXRemotingURI_PROP = "";
        SRXRemotingCred_PROP = "";
        Owner_PROP = "";
        SessionOptionsINI_PROP = "";
        // An ID of 0 means no default credential. Both SetMyDefaultUserCredential(null) and
        // RT_CredName rely on this.
        MyDefaultUserCredential_ID_PROP = 0;
        // This hook runs after all fields have their defaults, so initialization code placed in it
        // can read them.
        Initialize_TargetItem();
    }

    private void Initialize_TargetItem()
    {
    }

    #endregion Construct

    #region DataGetsAndSets

    /// <summary>TargetItem.IDLIST_Tags is <see cref="System.String"/>.IDLIST_Tags
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    /// <remarks>IDLIST - special handling as a list of IDs built/updated by SerializeIDs.
    /// </remarks>
    public virtual string IDLIST_Tags { get { return IDLIST_Tags_PROP; }
        set {
            // Strings are compared by value, so assigning an equal value returns early and SetData
            // is never called. Only a real change goes through the schema descriptor.
            if(IDLIST_Tags_PROP == value) return;
            TargetItem.SchemaProperties.@IDLIST_Tags.SetData(this, value);
        }
    }

    /// <summary>TargetItem.RT_LIST_TagNames is <see cref="System.String"/>.RT_LIST_TagNames
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    public virtual string RT_LIST_TagNames { get { return RT_LIST_TagNames_PROP; }
        set {
            if(RT_LIST_TagNames_PROP == value) return;
            TargetItem.SchemaProperties.@RT_LIST_TagNames.SetData(this, value);
        }
    }

    /// <summary>TargetItem.SRXRemotingURI is <see cref="System.String"/>.SRXRemotingURI
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    public virtual string SRXRemotingURI { get { return SRXRemotingURI_PROP; }
        set {
            if(SRXRemotingURI_PROP == value) return;
            TargetItem.SchemaProperties.@SRXRemotingURI.SetData(this, value);
        }
    }

    /// <summary>TargetItem.SRXRemotingCred is <see cref="System.String"/>.SRXRemotingCred
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    public virtual string SRXRemotingCred { get { return SRXRemotingCred_PROP; }
        set {
            if(SRXRemotingCred_PROP == value) return;
            TargetItem.SchemaProperties.@SRXRemotingCred.SetData(this, value);
        }
    }

    /// <summary>TargetItem.Owner is <see cref="System.String"/>.Owner
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    public virtual string Owner { get { return Owner_PROP; }
        set {
            if(Owner_PROP == value) return;
            TargetItem.SchemaProperties.@Owner.SetData(this, value);
        }
    }

    /// <summary>TargetItem.SessionOptionsINI is <see cref="System.String"/>.SessionOptionsINI
    /// is a DataProperty of <see cref="TargetItem"/>.
    /// </summary>
    public virtual string SessionOptionsINI { get { return SessionOptionsINI_PROP; }
        set {
            if(SessionOptionsINI_PROP == value) return;
            TargetItem.SchemaProperties.@SessionOptionsINI.SetData(this, value);
        }
    }

    /// <summary>TargetItem.MyTargetVariables is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="TargetVariable"/> class.
    /// Use GetMyTargetVariables to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<TargetVariable> MyTargetVariables { get { return GetMyTargetVariables(); } }
    /// <summary>GetMyTargetVariables() is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="TargetVariable"/> class.
    /// Use GetMyTargetVariables to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<TargetVariable> GetMyTargetVariables()
    {
        // The property getter delegates to this method, so an overridden filter applies to both
        // the property and the method.
        var result = NavigateN<TargetVariable>(TargetVariable.Schema, TargetItem.SchemaProperties.@MyTargetVariables);
        result = FilterGetMyTargetVariables(result);
        return result;
    }
    /// <summary>FilterGetMyTargetVariables()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<TargetVariable> FilterGetMyTargetVariables(IEnumerable<TargetVariable> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }
    /// <summary>More_MyTargetVariables(toAdd)
    /// adds <see cref="TargetVariable"/> class object to MyTargetVariables.
    /// </summary>
    public void More_MyTargetVariables(TargetVariable toAdd) {
        // TargetItem holds no list of its variables. InitializeSchema defines this 1-N link
        // against TargetVariable's MyTarget property, so adding works through that opposite side.
        this.AddToOpposite(toAdd, TargetItem.SchemaProperties.@MyTargetVariables);
    }

    /// <summary>TargetItem.MyJobControls is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="JobControl"/> class.
    /// Use GetMyJobControls to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<JobControl> MyJobControls { get { return GetMyJobControls(); } }
    /// <summary>GetMyJobControls() is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="JobControl"/> class.
    /// Use GetMyJobControls to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<JobControl> GetMyJobControls()
    {
        var result = NavigateN<JobControl>(JobControl.Schema, TargetItem.SchemaProperties.@MyJobControls);
        result = FilterGetMyJobControls(result);
        return result;
    }
    /// <summary>FilterGetMyJobControls()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<JobControl> FilterGetMyJobControls(IEnumerable<JobControl> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }
    /// <summary>More_MyJobControls(toAdd)
    /// adds <see cref="JobControl"/> class object to MyJobControls.
    /// </summary>
    public void More_MyJobControls(JobControl toAdd) {
        // The link is held on the JobControl side, through its MyUsedTarget property as registered
        // in InitializeSchema.
        this.AddToOpposite(toAdd, TargetItem.SchemaProperties.@MyJobControls);
    }

    /// <summary>TargetItem.MyMNActions is <see cref="ActionContext"/>.MyMNActions which is a N-N collection property
    /// <see cref="TargetItem"/> class and <see cref="ActionContext"/> class.
    /// Use GetMyMNActions to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<ActionContext> MyMNActions { get { return GetMyMNActions(); } }
    /// <summary>GetMyMNActions() is <see cref="ActionContext"/>.MyMNActions which is a N-N collection property
    /// <see cref="TargetItem"/> via MNActionTarget@MyMNActions <see cref="ActionContext"/>
    /// Use GetMyMNActions to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<ActionContext> GetMyMNActions()
    {
        // This is an N-N navigation through MNActionTarget. RT_IDLIST_Actions serializes exactly
        // what this method returns after filtering.
        var result = NavigateN<ActionContext>(ActionContext.Schema, TargetItem.SchemaProperties.@MyMNActions);
        result = FilterGetMyMNActions(result);
        return result;
    }
    /// <summary>FilterGetMyMNActions()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<ActionContext> FilterGetMyMNActions(IEnumerable<ActionContext> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }

    /// <summary>TargetItem.MyDefaultUserCredential
    /// is a relation property
    /// from <see cref="TargetItem"/> class representing 1-1 association
    /// to <see cref="UserCredentials"/> class.
    /// Use GetMyDefaultUserCredential() to retrieve object and
    /// application class for filtering.
    /// </summary>
    public virtual UserCredentials MyDefaultUserCredential { get { return GetMyDefaultUserCredential(); } set { SetMyDefaultUserCredential(value); } }
    /// <summary>GetMyDefaultUserCredential() is the object reference URI for
    /// <see cref="UserCredentials"/> class.
    /// Use GetMyDefaultUserCredential() to retrieve object and
    /// application class for filtering.
    /// </summary>
    public virtual UserCredentials GetMyDefaultUserCredential()
    {
        // The raw navigation result passes through the filter hook, so an override may replace it,
        // including with null.
        var result = Navigate1<UserCredentials>(UserCredentials.Schema, TargetItem.SchemaProperties.@MyDefaultUserCredential);
        result = FilterGetMyDefaultUserCredential(result);
        return result;
    }
    /// <summary>FilterGetMyDefaultUserCredential()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual UserCredentials FilterGetMyDefaultUserCredential(UserCredentials result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }
    /// <summary>SetMyDefaultUserCredential(UserCredentials value)
    /// sets _ID property to value.ID.
    /// </summary>
    public virtual void SetMyDefaultUserCredential(UserCredentials value) {
        // Passing null stores 0, the same value the constructor starts with. For example,
        // SetMyDefaultUserCredential(null) leaves the ID at 0, and RT_CredName then returns "".
        MyDefaultUserCredential_ID = (value == null)? 0 : value.ID;
    }
    /// <summary>TargetItem.MyDefaultUserCredential_ID
    /// is a relation property
    /// from <see cref="TargetItem"/> class representing 1-1 association
    /// to <see cref="UserCredentials"/> class. It is stored in the 
    /// database as an attribute on the primary class in the relationship.
    /// </summary>
    public virtual long MyDefaultUserCredential_ID { get { return MyDefaultUserCredential_ID_PROP; }
        set {
            if(MyDefaultUserCredential_ID_PROP == value) return;
            // The ID is written through the navigation descriptor rather than a data descriptor.
            // AddNavLProperty binds that descriptor to MyDefaultUserCredential_ID_PROP. A value of
            // 0 means no credential.
            TargetItem.SchemaProperties.@MyDefaultUserCredential.SetData(this, value);
        }
    }

    /// <summary>TargetItem.MyContainers is <see cref="TargetContainer"/>.MyContainers which is a N-N collection property
    /// <see cref="TargetItem"/> class and <see cref="TargetContainer"/> class.
    /// Use GetMyContainers to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<TargetContainer> MyContainers { get { return GetMyContainers(); } }
    /// <summary>GetMyContainers() is <see cref="TargetContainer"/>.MyContainers which is a N-N collection property
    /// <see cref="TargetItem"/> via MNContainerTarget@MyContainers <see cref="TargetContainer"/>
    /// Use GetMyContainers to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<TargetContainer> GetMyContainers()
    {
        // This is an N-N navigation through MNContainerTarget. Unlike the 1-N relations, this
        // class provides no More_ method for it.
        var result = NavigateN<TargetContainer>(TargetContainer.Schema, TargetItem.SchemaProperties.@MyContainers);
        result = FilterGetMyContainers(result);
        return result;
    }
    /// <summary>FilterGetMyContainers()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<TargetContainer> FilterGetMyContainers(IEnumerable<TargetContainer> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }

    /// <summary>TargetItem.MySelectionQueries is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="SelectionQuery"/> class.
    /// Use GetMySelectionQueries to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<SelectionQuery> MySelectionQueries { get { return GetMySelectionQueries(); } }
    /// <summary>GetMySelectionQueries() is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="SelectionQuery"/> class.
    /// Use GetMySelectionQueries to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<SelectionQuery> GetMySelectionQueries()
    {
        var result = NavigateN<SelectionQuery>(SelectionQuery.Schema, TargetItem.SchemaProperties.@MySelectionQueries);
        result = FilterGetMySelectionQueries(result);
        return result;
    }
    /// <summary>FilterGetMySelectionQueries()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<SelectionQuery> FilterGetMySelectionQueries(IEnumerable<SelectionQuery> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }
    /// <summary>More_MySelectionQueries(toAdd)
    /// adds <see cref="SelectionQuery"/> class object to MySelectionQueries.
    /// </summary>
    public void More_MySelectionQueries(SelectionQuery toAdd) {
        // The link is held on the SelectionQuery side, through its MyTargetItem property as
        // registered in InitializeSchema.
        this.AddToOpposite(toAdd, TargetItem.SchemaProperties.@MySelectionQueries);
    }

    /// <summary>TargetItem.MySRXRequests is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="SRXRequest"/> class.
    /// Use GetMySRXRequests to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<SRXRequest> MySRXRequests { get { return GetMySRXRequests(); } }
    /// <summary>GetMySRXRequests() is <b>1-N</b> relation
    /// from <see cref="TargetItem"/> class to <see cref="SRXRequest"/> class.
    /// Use GetMySRXRequests to retrieve IEnumerable of related objects and
    /// application class for filtering.
    /// </summary>
    public virtual IEnumerable<SRXRequest> GetMySRXRequests()
    {
        var result = NavigateN<SRXRequest>(SRXRequest.Schema, TargetItem.SchemaProperties.@MySRXRequests);
        result = FilterGetMySRXRequests(result);
        return result;
    }
    /// <summary>FilterGetMySRXRequests()
    /// is basically a call to model factory method Filter{PropName}().
    /// </summary>
    protected virtual IEnumerable<SRXRequest> FilterGetMySRXRequests(IEnumerable<SRXRequest> result)
    {
        // Base implementation of filter is null -- feel free to code over
        return result;
    }
    /// <summary>More_MySRXRequests(toAdd)
    /// adds <see cref="SRXRequest"/> class object to MySRXRequests.
    /// </summary>
    public void More_MySRXRequests(SRXRequest toAdd) {
        // The link is held on the SRXRequest side, through its MyEffectiveTarget property as
        // registered in InitializeSchema.
        this.AddToOpposite(toAdd, TargetItem.SchemaProperties.@MySRXRequests);
    }

    #endregion DataGetsAndSets

    #region SchemaAndClassesSetup

    /// <summary>Prevent partial initializations of a schema after successful full initialization.</summary>
    private static void InitializeSchema(bool partial = true)
    {
        if (RawSchema == null)
        {
            RawSchema = new EntitySchema(typeof(TargetItem), null, "targetitem", "TargetItem");
        }

        // The property list is built only on the first full request, when RawSchema still reports
        // Partial. The static constructor makes a partial call that creates just the bare
        // RawSchema. Any later read of Schema repeats only these two checks, so the property
        // definitions are added at most once for as long as FinishSchema leaves Partial unset.
        if (partial == false && RawSchema.Partial == true)
        {
            // The base class schema is read here, which finishes BaseOwnedEntity's schema before
            // this one is layered on top of it.
            var thissch = RawSchema.FinishSchema(BaseOwnedEntity.Schema);

            var IDLIST_Tags =
                thissch.AddDataProperty(typeof(string), "IDLIST_Tags");
            TargetItem.SchemaProperties.@IDLIST_Tags = IDLIST_Tags;
            var RT_LIST_TagNames =
                thissch.AddDataProperty(typeof(string), "RT_LIST_TagNames");
            TargetItem.SchemaProperties.@RT_LIST_TagNames = RT_LIST_TagNames;
            // This property and the other VIRTUAL, RUNTIME and COMPUTED ones below have no backing
            // field. Their values come from the property getters.
            var RT_IDLIST_Actions =
                thissch.AddDataProperty(typeof(string), "RT_IDLIST_Actions");
            TargetItem.SchemaProperties.@RT_IDLIST_Actions = RT_IDLIST_Actions;
            (TargetItem.SchemaProperties.@RT_IDLIST_Actions).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@RT_IDLIST_Actions).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@RT_IDLIST_Actions).SetTag(DYNTAGS.COMPUTED, true);
            var Category =
                thissch.AddDataProperty(typeof(string), "Category");
            TargetItem.SchemaProperties.@Category = Category;
            (TargetItem.SchemaProperties.@Category).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@Category).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@Category).SetTag(DYNTAGS.COMPUTED, true);
            var RT_CredName =
                thissch.AddDataProperty(typeof(string), "RT_CredName");
            TargetItem.SchemaProperties.@RT_CredName = RT_CredName;
            (TargetItem.SchemaProperties.@RT_CredName).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@RT_CredName).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@RT_CredName).SetTag(DYNTAGS.COMPUTED, true);
            var RT_DisplayValue =
                thissch.AddDataProperty(typeof(string), "RT_DisplayValue");
            TargetItem.SchemaProperties.@RT_DisplayValue = RT_DisplayValue;
            (TargetItem.SchemaProperties.@RT_DisplayValue).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@RT_DisplayValue).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@RT_DisplayValue).SetTag(DYNTAGS.COMPUTED, true);
            var SRXRemotingURI =
                thissch.AddDataProperty(typeof(string), "SRXRemotingURI");
            TargetItem.SchemaProperties.@SRXRemotingURI = SRXRemotingURI;
            var SRXRemotingCred =
                thissch.AddDataProperty(typeof(string), "SRXRemotingCred");
            TargetItem.SchemaProperties.@SRXRemotingCred = SRXRemotingCred;
            var Owner =
                thissch.AddDataProperty(typeof(string), "Owner");
            TargetItem.SchemaProperties.@Owner = Owner;
            var SessionOptionsINI =
                thissch.AddDataProperty(typeof(string), "SessionOptionsINI");
            TargetItem.SchemaProperties.@SessionOptionsINI = SessionOptionsINI;
            // TargetKind and LocalKind are declared in the schema as int, even though the
            // properties are typed as enums.
            var TargetKind =
                thissch.AddDataProperty(typeof(int), "TargetKind");
            TargetItem.SchemaProperties.@TargetKind = TargetKind;
            (TargetItem.SchemaProperties.@TargetKind).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@TargetKind).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@TargetKind).SetTag(DYNTAGS.COMPUTED, true);
            var LocalKind =
                thissch.AddDataProperty(typeof(int), "LocalKind");
            TargetItem.SchemaProperties.@LocalKind = LocalKind;
            (TargetItem.SchemaProperties.@LocalKind).SetTag(DYNTAGS.VIRTUAL, true);
            (TargetItem.SchemaProperties.@LocalKind).SetTag(DYNTAGS.RUNTIME, true);
            (TargetItem.SchemaProperties.@LocalKind).SetTag(DYNTAGS.COMPUTED, true);
            // Related classes are passed by RawSchema, not Schema, so finishing this schema does
            // not force their schemas to finish in the middle of it. Their own relations may point
            // back at TargetItem, and reading Schema there could re-enter this method before
            // Partial is cleared.
            var MyTargetVariables =
                thissch.AddNavRProperty("MyTargetVariables", TargetVariable.RawSchema, "MyTarget");
            TargetItem.SchemaProperties.@MyTargetVariables = MyTargetVariables;
            var MyJobControls =
                thissch.AddNavRProperty("MyJobControls", JobControl.RawSchema, "MyUsedTarget");
            TargetItem.SchemaProperties.@MyJobControls = MyJobControls;
            var MyMNActions =
                thissch.AddNavMNProperty("MyMNActions", ActionContext.RawSchema, MNActionTarget.RawSchema, true);
            TargetItem.SchemaProperties.@MyMNActions = MyMNActions;
            // The string names the backing field MyDefaultUserCredential_ID_PROP, so renaming that
            // field breaks this link without any compiler error. The 1-1 link is stored as that
            // long on this entity, not as an object reference.
            var MyDefaultUserCredential =
                thissch.AddNavLProperty("MyDefaultUserCredential", UserCredentials.RawSchema, "MyDefaultUserCredential_ID_PROP");
            TargetItem.SchemaProperties.@MyDefaultUserCredential = MyDefaultUserCredential;
            var MyContainers =
                thissch.AddNavMNProperty("MyContainers", TargetContainer.RawSchema, MNContainerTarget.RawSchema, true);
            TargetItem.SchemaProperties.@MyContainers = MyContainers;
            var MySelectionQueries =
                thissch.AddNavRProperty("MySelectionQueries", SelectionQuery.RawSchema, "MyTargetItem");
            TargetItem.SchemaProperties.@MySelectionQueries = MySelectionQueries;
            var MySRXRequests =
                thissch.AddNavRProperty("MySRXRequests", SRXRequest.RawSchema, "MyEffectiveTarget");
            TargetItem.SchemaProperties.@MySRXRequests = MySRXRequests;
        }
    }

    /// <summary>
    /// Only the partial schema is created here, so loading the type does not pull in the whole
    /// graph of related schemas. Full initialization waits for the first read of Schema.
    /// </summary>
    static TargetItem()
    {
        InitializeSchema();
    }

    /// <summary>
    /// The schema as constructed so far, possibly not yet finished.
    /// </summary>
    internal static EntitySchema RawSchema { get; private set; }

    /// <summary>
    /// Define accessor for the <b>static</b> <see cref="EntitySchema"/>
    /// singleton description for class <see cref="TargetItem"/>.
    /// </summary>
    /// <returns><see cref="EntitySchema"/></returns>
    public static EntitySchema Schema {
        // Every read of Schema goes through the finishing path, so VirtualSchema, StaticSchema and
        // the navigation calls all see the finished schema.
        get { InitializeSchema(false); return RawSchema; }
    }

    /// <summary>Getter for virtual (per-instance) <see cref="EntitySchema"/>.
    /// By default, it just returns <see cref="TargetItem"/>.Schema.
    /// Use this to access the virtual schema, specially for Navigate operations.</summary>
    /// <returns>virtual <see cref="EntitySchema"/>.</returns>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    override public EntitySchema VirtualSchema {
        get { return Schema; }
    }
    
    /// <summary>Getter for <i>static</i> <see cref="EntitySchema"/>, which must use the explicit name property
    /// because there isn't virtual schema available.
    /// By default, it just returns <see cref="TargetItem"/>.Schema.
    /// Use this (as opposed to VirtualSchema) to access this class's own static schema.
    /// </summary>
    /// <returns>virtual <see cref="EntitySchema"/>.</returns>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema {
        get { return Schema; }
    }

    #endregion Class and Schema Set-up

    #region SchemaBasedProcessing

    /// <summary>This sets the computed properties for "immediate" subclasses of this class.
    /// Each class should call its parent SetComputedProps to ensure entire chain of classes
    /// has the opportunity to set its properties.
    /// This is usually used when changes need to be reflected in the user interface.</summary>
    public override void SetComputedProps()
    {
        // The base class sets its computed values first, including RT_OwnerName, before this class
        // derives its own. Subclasses are expected to call this method in the same order.
        base.SetComputedProps();
        // A zombie gets no recomputation, only a debug assertion. Its owner name and tag names
        // keep whatever values they last had.
        if(!IsZombie()) {
            RT_OwnerName = ModelHelper.GetOwnerName(this, null);
            // The tag names go through the RT_LIST_TagNames setter, so SetData runs only when the
            // derived text differs from the current value.
            RT_LIST_TagNames = ModelHelper.ToTagNames(this, GetContext());
        } else {
            Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
        }
    }

    /// <summary>
    /// The 'get' for TargetItem.RT_DisplayValue <see cref="DaTypeString"/> ("String") is always
    /// empty string ("" or String.Empty). Override this virtual property getter to change that value.
    /// </summary>
	public virtual string RT_DisplayValue {
        get { return ""; }
        // Assigned values are discarded with a debug assertion. Subclasses change the value by
        // overriding the getter.
        set {
            Log.ASR.DbgAssertFormat(
                "Don't set TargetItem.RT_DisplayValue of {0} - read-only COMPUTED property!", ToStringD());
        }
    }

    /// <summary>
    /// The 'get' for TargetItem.RT_CredName <see cref="DaTypeString"/> ("String") returns the display
    /// name of the default user credential, or empty string ("" or String.Empty) if there is none.
    /// </summary>
	public virtual string RT_CredName {
        get {
            UserCredentials cred = null;
            // The ID is checked first so that a target with no credential (ID 0) never triggers a
            // navigation lookup. A nonzero ID whose navigation finds nothing also yields "".
            if (MyDefaultUserCredential_ID_PROP != 0) {
                cred = MyDefaultUserCredential;
            }
            return (cred == null) ? "" : cred.DisplayName;
        }
        // Assigned values are discarded, because the name is always derived from
        // MyDefaultUserCredential on each read.
        set {
            Log.ASR.DbgAssertFormat(
                "Don't set TargetItem.RT_CredName of {0} - PURE-COMPUTED property!", ToStringD());
        }
    }
    
    /// <summary>
    /// The 'get' for TargetItem.RT_IDLIST_Actions <see cref="DaTypeString"/> ("String") returns the
    /// serialized IDs of the related actions (MyMNActions).
    /// </summary>
    public virtual string RT_IDLIST_Actions {
        get {
            // The navigation result is materialized before serializing, so the serializer sees a
            // fixed list even if the filter hook returns a lazy sequence.
            var macts = GetMyMNActions().ToList();
            return IDList.ToSerializedIDs(macts, true);
        }
        // This setter discards the value and only logs a debug assertion. The property is tagged
        // VIRTUAL, RUNTIME and COMPUTED in the schema, and its value always comes from
        // MyMNActions.
        set {
            Log.ASR.DbgAssertFormat(
                "Don't set TargetItem.RT_IDLIST_Actions of {0} - PURE-COMPUTED property!", ToStringD());
        }
    }

    /// <summary>
    /// The 'get' for TargetItem.Category <see cref="DaTypeString"/> ("String") is always
    /// empty string ("" or String.Empty). Override this virtual property getter to change that value.
    /// </summary>
    public virtual string Category {
        get { return ""; }
        // Unlike the other computed properties, assigning Category neither stores the value nor
        // logs an assertion.
        set { ; }
    }

    /// <summary>
    /// The 'get' for TargetItem.LocalKind <see cref="LocalExecutionType"/> is always
    /// LocalExecutionType.LocalNone. Override this virtual property getter to change that value.
    /// </summary>
    public virtual LocalExecutionType LocalKind {
        get { return LocalExecutionType.LocalNone; }
        // Assigned values are discarded with a debug assertion. Subclasses supply the kind by
        // overriding the getter.
        set {
            Log.ASR.DbgAssertFormat(
                "Don't set TargetItem.LocalKind of {0} - PURE-COMPUTED property!", ToStringD());
        }
    }
    
    /// <summary>
    /// IsLocalExecution uses LocalKind to determine whether
    /// execution must be local (no TCP/IP connection). Any kind other than
    /// LocalNone, including impersonated execution, counts as local.
    /// </summary>
    public bool IsLocalExecution() {
        // Every kind except LocalNone counts as local. For example, LocalRunAs, LocalLoopback and
        // LocalImpersonate all return true here.
        return (LocalKind == LocalExecutionType.LocalNone) ? false : true;
    }

    /// <summary>
    /// Returns whether this object has a container context for subprocesses
    /// who use a .Local* current target (typically of VIRTUAL TYPE) instead of one
    /// named with the Target option and located by brokering.
    /// </summary>
    public bool IsLocalRunAs() {
        return LocalKind == LocalExecutionType.LocalRunAs;
    }

    /// <summary>
    /// Returns whether this object has a container context for subprocesses
    /// who use a .Local* current target (typically of VIRTUAL TYPE) instead of one
    /// named with the Target option and located by brokering.
    /// </summary>
    public bool IsLocalLoopback() {
        return LocalKind == LocalExecutionType.LocalLoopback;
    }

    /// <summary>
    /// Returns whether this object has a container context for subprocesses
    /// who use a .Local* current target (typically of VIRTUAL TYPE) instead of one
    /// named with the Target option and located by brokering.
    /// </summary>
    public bool IsLocalImpersonate() {
        return LocalKind == LocalExecutionType.LocalImpersonate;
    }

    /// <summary>
    /// The 'get' for TargetItem.TargetKind <see cref="ConnectionType"/> is always
    /// ConnectionType.CUSTOM. Override this virtual property getter to change that value.
    /// </summary>
    public virtual ConnectionType TargetKind {
        get { return ConnectionType.CUSTOM; }
        // Assigned values are discarded with a debug assertion. The schema records TargetKind as
        // int, while this property exposes it as ConnectionType.
        set {
            Log.ASR.DbgAssertFormat(
                "Don't set TargetConnection.TargetKind of {0} - PURE-COMPUTED property!", ToStringD());
        }
    }
    
    #endregion // end computed_properties
}  // end class TargetItem
}  // end of namespace Com.JalteRix.VSR.Base.ModelData
