/*
 * Defines an entity that keeps a few stored fields, a reference to one ISelection held as a
 * numeric ID, and a many-to-many list of ParamProxy entities held as an ID-list string. When a
 * setter gets a new value, it routes the write through the matching static schema property instead
 * of assigning the backing field. The schema is built in two phases: the static constructor only
 * creates the raw schema, and the first read of Schema completes it against the base schema and
 * registers every data and navigation property. The RT_ properties are registered as virtual,
 * runtime and computed, and most of their getters read through MySelection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
{
     public class ParamQueryRef : ParamValueItemImpl
     {
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected string LIST_InputRefs_PROP;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected bool Editable_PROP;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected string ValInputNames_PROP;
          /// <summary>
          /// The schema locates this field by its name string "MySelection_ID_PROP" when the
          /// MySelection navigation property is registered, so renaming it also means changing that
          /// string.
          /// </summary>
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected long MySelection_ID_PROP;
          /// <summary>
          /// The MyMMInputRefs navigation property locates this field by its name string
          /// "IDLIST_MyMMInputRefs_PROP"; it holds the list form of the linked ParamProxy entities.
          /// </summary>
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected string IDLIST_MyMMInputRefs_PROP;

          /// <summary>
          /// Starts with empty strings, false and 0, so a new entity has no null strings; a
          /// MySelection_ID of 0 is the same value SetMySelection writes for a null selection.
          /// </summary>
          public ParamQueryRef () 
          {
               LIST_InputRefs_PROP = "";
               Editable_PROP = false;
               ValInputNames_PROP = "";
               MySelection_ID_PROP = 0;
               IDLIST_MyMMInputRefs_PROP = "";
          }

          /// <summary>
          /// Passed as the factory delegate when RawSchema is constructed in InitializeSchema.
          /// </summary>
          internal static ParamQueryRef CreateEntity() 
          {
               return new ParamQueryRef();
          }

          public virtual string LIST_InputRefs
          {
               get {
                    return LIST_InputRefs_PROP;
               }

               // An unchanged value returns early; otherwise the setter never assigns the backing
               // field itself but hands the value to the schema property, which is only assigned
               // once Schema has been read and the full initialization has run.
               set {
                    if ( LIST_InputRefs_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    SchemaProperties.LIST_InputRefs.SetData(this, value);
               }
          }

          public virtual bool Editable
          {
               get {
                    return Editable_PROP;
               }

               set {
                    if ( Editable_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    SchemaProperties.Editable.SetData(this, value);
               }
          }

          public virtual string ValInputNames
          {
               get {
                    return ValInputNames_PROP;
               }

               set {
                    if ( ValInputNames_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    SchemaProperties.ValInputNames.SetData(this, value);
               }
          }

          /// <summary>
          /// Both accessors delegate to the virtual Get/Set methods, so overriding those changes
          /// the property's behaviour too.
          /// </summary>
          public virtual  ISelection MySelection
          {
               get {
                    return GetMySelection();
               }
               set {
                    SetMySelection(value);
               }
          }

          /// <summary>
          /// Loads the referenced ISelection through the MySelection navigation property, then
          /// passes it through the filter hook; callers such as the RT_ getters must cope with a
          /// null result.
          /// </summary>
          public virtual ISelection GetMySelection()
          {
               ISelection result = Navigate1<ISelection>( ISelection.Schema, SchemaProperties.MySelection);
               result = FilterGetMySelection(result);
               return result;
          }

          /// <summary>
          /// Hook for derived types to replace or adjust the navigated selection; the default
          /// returns it unchanged.
          /// </summary>
          protected virtual ISelection FilterGetMySelection(ISelection result)
          {
               return result;;
          }

          /// <summary>
          /// Only the ID is stored: a selection whose ID is 42 sets MySelection_ID to 42, and null
          /// sets it to 0, both going through the MySelection_ID setter below.
          /// </summary>
          public virtual void SetMySelection(ISelection value)
          {
               this.MySelection_ID = ( value == null ? (long) 0 : value.ID);
          }

          public virtual long MySelection_ID
          {
               get {
                    return MySelection_ID_PROP;
               }

               // The navigation property is cast to SchemaDataProperty so its SetData can write
               // the ID field named when MySelection was registered.
               set {
                    if ( MySelection_ID_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    ((SchemaDataProperty) SchemaProperties.MySelection).SetData(this, value);
               }
          }

          public virtual  IEnumerable<ParamProxy> MyMMInputRefs
          {
               get {
                    return GetMyMMInputRefs();
               }
          }

          /// <summary>
          /// Resolves the many-to-many list through the MyMMInputRefs navigation property and then
          /// passes it through the overridable filter hook.
          /// </summary>
          public virtual IEnumerable<ParamProxy> GetMyMMInputRefs()
          {
               IEnumerable<ParamProxy> result = NavigateMM<ParamProxy>( SchemaProperties.MyMMInputRefs, false);
               result = FilterGetMyMMInputRefs(result);
               return result;
          }

          protected virtual IEnumerable<ParamProxy> FilterGetMyMMInputRefs(IEnumerable<ParamProxy> result)
          {
               return result;;
          }

          /// <summary>
          /// Writes the linked entities through the navigation property instead of editing
          /// IDLIST_MyMMInputRefs directly.
          /// </summary>
          public virtual void SetMyMMInputRefs(IEnumerable<ParamProxy> value)
          {
               SchemaProperties.MyMMInputRefs.SetNavEntities(this, value);
          }

          public virtual string IDLIST_MyMMInputRefs
          {
               get {
                    return IDLIST_MyMMInputRefs_PROP;
               }

               // As with MySelection_ID, the navigation property is cast to SchemaDataProperty so
               // the raw ID-list string can be written through SetData.
               set {
                    if ( IDLIST_MyMMInputRefs_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    ((SchemaDataProperty) SchemaProperties.MyMMInputRefs).SetData(this, value);
               }
          }

          #region SCHEMAINIT Schema Definition
          /// <summary>
          /// With partial true, only creates RawSchema. With partial false, it returns early once
          /// RawSchema no longer reports Partial; otherwise it finishes the schema and registers
          /// every property. Trace: the static constructor calls it with true, and the first read
          /// of Schema calls it with false.
          /// </summary>
          static void InitializeSchema(bool partial = true) 
          {

               if (RawSchema == null) {
                    RawSchema = new EntitySchema( typeof(ParamQueryRef), CreateEntity, "paramqueryref", "ParamQueryRef");
               }

               if ( partial || !RawSchema.Partial) {
                    return;
               }

               // Reading ParamValueItemImpl.Schema here runs the base type's completion first, so
               // inherited properties exist before this type adds its own.
               EntitySchema schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
               SchemaProperties.LIST_InputRefs = schema.AddDataProperty( typeof( string), "LIST_InputRefs");
               SchemaProperties.Editable = schema.AddDataProperty( typeof( bool), "Editable");
               SchemaProperties.ValInputNames = schema.AddDataProperty( typeof( string), "ValInputNames");
               // None of the RT_ properties has a backing field; tagged virtual, runtime and
               // computed, their values come from the getters at the end of the class.
               SchemaProperties.RT_InputNames = schema.AddDataProperty( typeof( string), "RT_InputNames");
               ((TaggedClass) SchemaProperties.RT_InputNames).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_InputNames).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_InputNames).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_QueryName = schema.AddDataProperty( typeof( string), "RT_QueryName");
               ((TaggedClass) SchemaProperties.RT_QueryName).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_QueryName).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_QueryName).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_Realtime = schema.AddDataProperty( typeof( bool), "RT_Realtime");
               ((TaggedClass) SchemaProperties.RT_Realtime).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_Realtime).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_Realtime).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_Interactive = schema.AddDataProperty( typeof( bool), "RT_Interactive");
               ((TaggedClass) SchemaProperties.RT_Interactive).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_Interactive).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_Interactive).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_AutoLoad = schema.AddDataProperty( typeof( bool), "RT_AutoLoad");
               ((TaggedClass) SchemaProperties.RT_AutoLoad).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_AutoLoad).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_AutoLoad).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_IsValidator = schema.AddDataProperty( typeof( bool), "RT_IsValidator");
               ((TaggedClass) SchemaProperties.RT_IsValidator).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_IsValidator).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_IsValidator).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_Dynamic = schema.AddDataProperty( typeof( bool), "RT_Dynamic");
               ((TaggedClass) SchemaProperties.RT_Dynamic).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_Dynamic).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_Dynamic).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_CachedKeySet = schema.AddDataProperty( typeof( string), "RT_CachedKeySet");
               ((TaggedClass) SchemaProperties.RT_CachedKeySet).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_CachedKeySet).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_CachedKeySet).SetTag( DYNTAGS.COMPUTED, true);
               SchemaProperties.RT_CachedDisplaySet = schema.AddDataProperty( typeof( string), "RT_CachedDisplaySet");
               ((TaggedClass) SchemaProperties.RT_CachedDisplaySet).SetTag( DYNTAGS.VIRTUAL, true);
               ((TaggedClass) SchemaProperties.RT_CachedDisplaySet).SetTag( DYNTAGS.RUNTIME, true);
               ((TaggedClass) SchemaProperties.RT_CachedDisplaySet).SetTag( DYNTAGS.COMPUTED, true);
               // The target is given as ISelection.RawSchema rather than Schema, so registering
               // this link does not call ISelection's Schema getter.
               SchemaProperties.MySelection = (SchemaNavLProperty) schema.AddNavLProperty( "MySelection", ISelection.RawSchema,  "MySelection_ID_PROP");

               // Tagged IDLIST with "ParamProxy" to mark the string field that holds the linked
               // ParamProxy IDs.
               SchemaProperties.MyMMInputRefs = (SchemaNavLMProperty) schema.AddNavLMProperty( "MyMMInputRefs", ParamProxy.RawSchema,  "IDLIST_MyMMInputRefs_PROP");
               ((TaggedClass) SchemaProperties.MyMMInputRefs).SetTag( DYNTAGS.IDLIST, "ParamProxy");
          }

          static ParamQueryRef() 
          {
               InitializeSchema( true);
          }

          /// <summary>
          /// May still be partial; reading Schema guarantees the completed form.
          /// </summary>
          internal static EntitySchema RawSchema { get; private set;}
          /// <summary>
          /// Hides the base static Schema and forces full initialization of this type before
          /// returning.
          /// </summary>
          new public static EntitySchema Schema {
               get {
                    InitializeSchema(false);
                    return RawSchema;
               }
          }

          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public override EntitySchema VirtualSchema {
               get { 
                    return Schema; 
               }
          }

          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          new public EntitySchema StaticSchema {
               get { 
                    return Schema; 
               }
          }

          /// <summary>
          /// Inherits the base SchemaProperties so inherited and own property handles are reachable
          /// through one name; the fields here stay null until Schema has been read.
          /// </summary>
          public class SchemaProperties: ParamValueItemImpl.SchemaProperties {
               public static SchemaDataProperty LIST_InputRefs;
               public static SchemaDataProperty Editable;
               public static SchemaDataProperty ValInputNames;
               public static SchemaDataProperty RT_InputNames;
               public static SchemaDataProperty RT_QueryName;
               public static SchemaDataProperty RT_Realtime;
               public static SchemaDataProperty RT_Interactive;
               public static SchemaDataProperty RT_AutoLoad;
               public static SchemaDataProperty RT_IsValidator;
               public static SchemaDataProperty RT_Dynamic;
               public static SchemaDataProperty RT_CachedKeySet;
               public static SchemaDataProperty RT_CachedDisplaySet;
               public static SchemaNavLProperty MySelection;
               public static SchemaNavLMProperty MyMMInputRefs;
          }

          #endregion

          /// <summary>
          /// This type holds no string value of its own, so the getter returns an empty string and
          /// the setter changes nothing apart from a debug assertion.
          /// </summary>
          public override string RT_StringVal { 
               get {
                    return "";
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_StringVal of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          /// <summary>
          /// Each RT_ getter navigates MySelection again on every read and returns an empty string
          /// or false when no selection is found; each setter only raises a debug assertion.
          /// </summary>
          public virtual string RT_InputNames { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return "";
                    }
                    return sele.RT_InputNames;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_InputNames of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          /// <summary>
          /// Exposes the selection's DisplayName.
          /// </summary>
          public virtual string RT_QueryName { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return "";
                    }
                    return sele.DisplayName;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_QueryName of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          public virtual bool RT_Interactive { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return false;
                    }
                    return sele.Interactive;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_Interactive of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          public virtual bool RT_AutoLoad { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return false;
                    }
                    return sele.AutoLoad;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_AutoLoad of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          /// <summary>
          /// Returns false for every instance, whether or not a selection is found.
          /// </summary>
          public virtual bool RT_IsValidator { 
               get {
                    ISelection sele = this.MySelection;
                    return false;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_IsValidator of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          public virtual bool RT_Dynamic { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return false;
                    }
                    return sele.Dynamic;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_Dynamic of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          public virtual bool RT_Realtime { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return false;
                    }
                    return sele.Realtime;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_Realtime of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          /// <summary>
          /// Passes the selection's cached display set through, or an empty string without a
          /// selection.
          /// </summary>
          public virtual string RT_CachedDisplaySet { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return "";
                    }
                    return sele.RT_CachedDisplaySet;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_CachedDisplaySet of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }

          /// <summary>
          /// Passes the selection's cached key set through, or an empty string without a selection.
          /// </summary>
          public virtual string RT_CachedKeySet { 
               get {
                    ISelection sele = this.MySelection;
                    if ( sele == null) {
                         return "";
                    }
                    return sele.RT_CachedKeySet;
               }
               set {
                    Log.ASR.DbgAssertFormat( "Don't set ParamQueryRef.RT_CachedKeySet of {0} - read-only COMPUTED property!", this.ToStringD());
               }
          }
     } // ParamQueryRef
} // Com.JalteRix.VSR.Base.ModelData
