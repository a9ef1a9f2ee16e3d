namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// Implemented by entities that carry a list of tags and their names.
    /// </summary>
    public interface IIDListTags
    {
        // helper for serializing list of Tags
        string IDLIST_Tags { get; set; }
        string RT_LIST_TagNames { get; set; }
    }

    public interface IOwner
    {
        // the account that owns this entity instance
        string Owner { get; set; }
    }
}
