/*
 * Defines an entity type registered as "tagitem" that adds no data members to BaseEntity. Its
 * schema is created partial in the static constructor and completed against BaseEntity.Schema on
 * the first read of Schema, VirtualSchema or StaticSchema.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class TagItem : BaseEntity {
        
        public TagItem() {
        }
        
        /// <summary>
        /// Hides the base factory with new and is passed to EntitySchema to construct blank TagItem
        /// instances.
        /// </summary>
        new internal static TagItem CreateEntity() {
            return new TagItem();
        }
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(TagItem), CreateEntity, "tagitem", "TagItem");
            }
            if (!partial && RawSchema.Partial) {
                // The result of FinishSchema is discarded because this class registers no data
                // properties of its own.
                RawSchema.FinishSchema(BaseEntity.Schema);
            }
        }
        
        static TagItem() {
            InitializeSchema(partial: true);
        }
        
        /// <summary>
        /// Информация об описателе сущности класса
        /// </summary>
        public static EntitySchema Schema {
            get {
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности экземпляра
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema {
            get {
                return TagItem.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return TagItem.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// Declares nothing new, so only the descriptors inherited from BaseEntity.SchemaProperties
        /// are available through it.
        /// </summary>
        public new class SchemaProperties : BaseEntity.SchemaProperties {
        }
    }
}
