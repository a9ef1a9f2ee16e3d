/*
 * Defines an entity that holds one stored string and a reverse navigation to a TargetVariable.
 * RT_StringVal forwards to StringVal, so reads and writes go through the same checked setter. Like
 * the other schema-backed entities, the static constructor creates the raw schema, and the first
 * read of Schema finishes it against the base schema and registers StringVal and MyTargetVariable.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
{
     /// <summary>
     /// Parameter Value
     /// </summary>

     public class ParamValue : ParamValueItemImpl
     {
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          protected string StringVal_PROP;

          /// <summary>
          /// Starts with an empty string, so StringVal is never null on a new entity.
          /// </summary>
          public ParamValue () 
          {
               StringVal_PROP = "";
          }

          internal static ParamValue CreateEntity() 
          {
               return new ParamValue();
          }

          public virtual string StringVal
          {
               get {
                    return StringVal_PROP;
               }

               // Equal values return early; otherwise the write goes through the schema property,
               // which exists only after Schema has been read.
               set {
                    if ( StringVal_PROP == value) {
                        return; // No changes - nothing to do.
                    }
                    SchemaProperties.StringVal.SetData(this, value);
               }
          }

          public virtual  TargetVariable MyTargetVariable
          {
               get {
                    return GetMyTargetVariable();
               }
          }

          /// <summary>
          /// Adds the link through AddToOpposite with the MyTargetVariable navigation property, not
          /// by assigning a field on this entity.
          /// </summary>
          public void More_MyTargetVariable( TargetVariable toAdd)
          {
               this.AddToOpposite( toAdd, SchemaProperties.MyTargetVariable);
          }

          /// <summary>
          /// Resolves the TargetVariable through the navigation property and passes it through the
          /// overridable filter hook, which returns it unchanged by default.
          /// </summary>
          public virtual TargetVariable GetMyTargetVariable()
          {
               TargetVariable result = Navigate1<TargetVariable>( TargetVariable.Schema, SchemaProperties.MyTargetVariable);
               result = FilterGetMyTargetVariable(result);
               return result;
          }

          protected virtual TargetVariable FilterGetMyTargetVariable(TargetVariable result)
          {
               return result;;
          }

          #region SCHEMAINIT Schema Definition
          static void InitializeSchema(bool partial = true) 
          {

               if (RawSchema == null) {
                    RawSchema = new EntitySchema( typeof(ParamValue), CreateEntity, "paramvalue", "ParamValue");
               }

               if ( partial || !RawSchema.Partial) {
                    return;
               }

               EntitySchema schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
               SchemaProperties.StringVal = schema.AddDataProperty( typeof( string), "StringVal");
               // Registered against TargetVariable.RawSchema with the name "MyValue", so
               // registering it does not call TargetVariable's Schema getter.
               SchemaProperties.MyTargetVariable = (SchemaNavRProperty) schema.AddNavRProperty( "MyTargetVariable", TargetVariable.RawSchema, "MyValue");
          }

          static ParamValue() 
          {
               InitializeSchema( true);
          }

          internal static EntitySchema RawSchema { get; private set;}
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

          public class SchemaProperties: ParamValueItemImpl.SchemaProperties {
               public static SchemaDataProperty StringVal;
               public static SchemaNavRProperty MyTargetVariable;
          }

          #endregion

          /// <summary>
          /// Forwards to StringVal in both directions, so setting an unchanged value is a no-op and
          /// any new value goes through SetData.
          /// </summary>
          public override string RT_StringVal { 
               get {
                    return this.StringVal;
               }
               set {
                    this.StringVal = value;
               }
          }
     } // ParamValue
} // Com.JalteRix.VSR.Base.ModelData
