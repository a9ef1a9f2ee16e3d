namespace Com.JalteRix.VSR.UI.ClientModel
{
using System;
using Com.JalteRix.Util.Entities.Framework;

/// <summary>
/// Entity holding one string property. SchemaProperties.Data stays null until Schema has been read.
/// </summary>
public class RawData : BaseEntity
{
   public class SchemaProperties : BaseEntity.SchemaProperties
   {
      public static SchemaDataProperty Data;
   }

   // NOTES: members prefixed with "virtual" when appropriate

   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   protected string Data_PROP;

   public RawData()
   {
      Data_PROP = "";
   }

   static internal RawData CreateEntity()
   { 
      return new RawData();
   }
   
   public string Data {
      get { return Data_PROP; }
      // Equal text returns early. Assigning null while Data holds "" counts as a change and
      // reaches SetData.
      set { if (Data_PROP == value) return; SchemaProperties.Data.SetData(this, (Object)value); } 
   }

   static void InitializeSchema(bool partial=true)
   { 
      if (RawSchema == null)
         RawSchema = new EntitySchema(typeof(RawData), CreateEntity,
                              "rawdata", "RawData");
         
      // NOTE: The partial parameter is used `false` in a static constructor to complete schema creation.
      // However, it's possible to set it to `true` in a static constructor in a derived class that
      // depends on the schema in this class. The recursive static constructor calling behavior allows this to work.
      
      if (!partial && RawSchema.Partial)
      {
         // Runs once Schema is read and only while RawSchema.Partial is true. The parent schema is
         // BaseEntity.Schema.
         var schema = RawSchema.FinishSchema(BaseEntity.Schema);

         SchemaProperties.Data = schema.AddDataProperty(typeof(string),"Data");
      }
   }

   static RawData()
   {
      InitializeSchema(true);
   }
   
   static internal EntitySchema RawSchema { get; private set; }

   static public EntitySchema Schema {
         get { InitializeSchema(false); return RawSchema; }
   }

     
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public override EntitySchema VirtualSchema {
         get { return Schema; }
   }
      
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   public EntitySchema StaticSchema {
         get { return Schema; }
   }
}
} // end namespace
