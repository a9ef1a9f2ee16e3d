namespace Com.JalteRix.Util.Windows.CredStore
{
  using Com.JalteRix.Base;
  using System;

  /// <summary>
  /// Provider-specific credential implementation.  Supports blobs.
  /// </summary>
  public class CItemImpl : CItemSimple
  {
    public CItemImpl(string target, string user = null)
      : this(target, user, (System.Security.SecureString)null)
    {
    }

    public CItemImpl(string target, string user, System.Security.SecureString pwd)
      : base(target, user, pwd)
    {
      // Stamped with local time at creation. Copy carries the source's value over, and CredMan
      // replaces it with the store's UTC write time.
      LastChanged = DateTime.Now;
    }

    /// <summary>
    /// A null item gives an empty target and user and a null password. This constructor does not
    /// copy Blob; Copy does that separately.
    /// </summary>
    public CItemImpl(CItem item = null)
      : this(item != null ? item.TargetName : "",
              item != null ? item.UserName : "",
              item != null ? item.Password : null)
    {
      if (item != null)
      {
        ValidUntil = item.ValidUntil;
      }
    }


    // Implementation-specific

    public byte[] Blob { get; set; }

    /// <summary>
    /// Zero before releasing
    /// </summary>
    private void ClearBlob()
    {
      if (Blob != null)
      {
        // Overwrites the bytes in place before the reference is dropped. Anyone else holding the
        // same array sees zeros afterwards.
        Array.Clear(Blob, 0, Blob.Length);
      }
      Blob = null;
    }

    public override int Length
    {
      get
      {
        // Reports the larger of the base length and the blob length.
        int l = base.Length;
        int bl = 0;
        if (Blob != null)
        {
          bl = Blob.Length;
        }
        return Math.Max(l, bl);
      }
    }


    public override void Clear()
    {
      ClearBlob();
      // The blob is zeroed before the base fields are cleared.
      base.Clear();
    }


    public override CItem Copy()
    {
      var copy = new CItemImpl(this);
      // CopyBlob makes a separate array, so clearing the copy leaves the source's bytes intact.
      copy.CopyBlob(this);
      copy.LastChanged = LastChanged;
      return copy;
    }

    public CItemImpl CopyImpl()
    {
      // Yields null if an override of Copy returns something other than a CItemImpl.
      return Copy() as CItemImpl;
    }


    /// <summary>
    /// Returns false if the other item is of another type or has no blob.
    /// </summary>
    public bool CopyBlob(CItem other)
    {
      // On false, this item's Blob is left unchanged.
      var impl = other as CItemImpl;
      if ((impl == null) || (impl.Blob == null))
      {
        return false;
      }
      Blob = new byte[impl.Blob.Length];
      Array.Copy(impl.Blob, Blob, Blob.Length);
      return true;
    }

    /// <summary>
    /// Check for right type and generate suitable error
    /// </summary>
    static public string DbgComplainType(CItem item)
    {
      if (item == null)
      {
        return "";
      }
      var impl = item as CItemImpl;
      if (impl == null)
      {
        string err = "Error: Unexpected item type: " + item.GetType().Name;
        // The condition is always false at this point, so the assert always fires.
        Com.JalteRix.Util.Logging.Log.ASR.DbgAssert(impl != null, err);
        return err;
      }
      return "";
    }


    /// <summary>
    /// Leaves an empty error string if all is well.  Expect this to also generate
    /// a non-empty error string or return null if the type is wrong.
    /// Often missue this when maybe more robust to look up derived class directly
    /// or find extension method.
    /// </summary>
    public static CItemImpl ExtractImpl(CItem item)
    {
      string dummy;
      return ExtractImpl(item, out dummy);
    }
    /// <summary>
    /// Leaves an empty error string if all is well.  Expect this to also generate
    /// a non-empty error string or return null if the type is wrong.
    /// Often missue this when maybe more robust to look up derived class directly
    /// or find extension method.
    /// </summary>
    public static CItemImpl ExtractImpl(CItem item, out string error)
    {
      var impl = item as CItemImpl;
      // A null item also lands here. DbgComplainType gives "" for null, so the result is null with
      // an empty error, while a wrong type gives null with a message.
      if (!(item is CItemImpl)) {
        error = CItemImpl.DbgComplainType(item);
        return impl;
      }
      error = string.Empty;
      return impl;
    }
  }
}
