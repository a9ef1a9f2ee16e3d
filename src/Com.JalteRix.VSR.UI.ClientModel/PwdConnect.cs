/*
 * An IHostConnect that carries connection options: which PwdServer API to use, an impersonation
 * flag and three Opt_AIM strings. Every property follows one pattern. The getter returns a
 * protected backing field, and the setter returns early on an equal value, otherwise calling the
 * matching SchemaDataProperty's SetData. The static constructor creates the schema partially with
 * CreateEntity as factory. The first Schema read finishes it on top of IHostConnect.Schema and
 * registers the five properties, which assigns the SchemaProperties fields the setters depend on.
 */
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;//BaseEntity
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Bool = System.Boolean;
using Byte = System.Byte;
using Int16 = System.Int16;
using Int32 = System.Int32;
using Int64 = System.Int64;
using Decimal = System.Decimal;
using EntityAI = System.String;

namespace Com.JalteRix.VSR.UI.ClientModel//PwdConnect
{
  public class PwdConnect : IHostConnect//PwdConnect
  {
    #region Properties
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected PwdServer PwdAPI_PROP;//PwdAPI
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected Bool Opt_Impersonate_PROP;//Opt_Impersonate
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Opt_AIMAppID_PROP;//Opt_AIMAppID
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Opt_AIMDefaultSafe_PROP;//Opt_AIMDefaultSafe
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Opt_AIMDefaultFolder_PROP;//Opt_AIMDefaultFolder
    #endregion Properties
    #region Constructors
    public PwdConnect()//PwdConnect
    {
      // PwdServer.None is the starting API, and the three strings start empty rather than null.
      PwdAPI_PROP = PwdServer.None;
      Opt_Impersonate_PROP = false;
      Opt_AIMAppID_PROP = "";
      Opt_AIMDefaultSafe_PROP = "";
      Opt_AIMDefaultFolder_PROP = "";
    }
    #endregion Constructors

    #region Public Properties
    public PwdServer PwdAPI
    {
      get { return PwdAPI_PROP; }//PwdAPI
      set//PwdAPI
      {
        // Enum comparison, so only a different PwdServer value goes to SetData.
        if (PwdAPI_PROP == value)//PwdAPI
          return;//PwdAPI
        SchemaProperties.PwdAPI.SetData(this, value);//PwdAPI
      }//PwdAPI
    }//PwdAPI

    public Bool Opt_Impersonate
    {
      get { return Opt_Impersonate_PROP; }//Opt_Impersonate
      set//Opt_Impersonate
      {
        if (Opt_Impersonate_PROP == value)//Opt_Impersonate
          return;//Opt_Impersonate
        SchemaProperties.Opt_Impersonate.SetData(this, value);//Opt_Impersonate
      }//Opt_Impersonate
    }//Opt_Impersonate

    public string Opt_AIMAppID
    {
      get { return Opt_AIMAppID_PROP; }//Opt_AIMAppID
      set//Opt_AIMAppID
      {
        // String == compares contents, and null differs from empty, so assigning null over the
        // empty default counts as a change.
        if (Opt_AIMAppID_PROP == value)//Opt_AIMAppID
          return;//Opt_AIMAppID
        SchemaProperties.Opt_AIMAppID.SetData(this, value);//Opt_AIMAppID
      }//Opt_AIMAppID
    }//Opt_AIMAppID

    public string Opt_AIMDefaultSafe
    {
      get { return Opt_AIMDefaultSafe_PROP; }//Opt_AIMDefaultSafe
      set//Opt_AIMDefaultSafe
      {
        if (Opt_AIMDefaultSafe_PROP == value)//Opt_AIMDefaultSafe
          return;//Opt_AIMDefaultSafe
        SchemaProperties.Opt_AIMDefaultSafe.SetData(this, value);//Opt_AIMDefaultSafe
      }//Opt_AIMDefaultSafe
    }//Opt_AIMDefaultSafe

    public string Opt_AIMDefaultFolder
    {
      get { return Opt_AIMDefaultFolder_PROP; }//Opt_AIMDefaultFolder
      set//Opt_AIMDefaultFolder
      {
        if (Opt_AIMDefaultFolder_PROP == value)//Opt_AIMDefaultFolder
          return;//Opt_AIMDefaultFolder
        SchemaProperties.Opt_AIMDefaultFolder.SetData(this, value);//Opt_AIMDefaultFolder
      }//Opt_AIMDefaultFolder
    }//Opt_AIMDefaultFolder
    #endregion Public Properties
    #region Public Methods
    internal static PwdConnect CreateEntity() => new PwdConnect();
    #endregion Public Methods

    #region Schema
    #region Class SchemaProperties
    /// <summary>
    /// Derives from IHostConnect.SchemaProperties, so the base's static property handles stay
    /// reachable through PwdConnect.SchemaProperties.
    /// </summary>
    public new class SchemaProperties : IHostConnect.SchemaProperties
    {
      #region Properties
      public static SchemaDataProperty PwdAPI;
      public static SchemaDataProperty Opt_Impersonate;
      public static SchemaDataProperty Opt_AIMAppID;
      public static SchemaDataProperty Opt_AIMDefaultSafe;
      public static SchemaDataProperty Opt_AIMDefaultFolder;
      #endregion Properties
    }
    #endregion Class SchemaProperties

    static PwdConnect() { InitializeSchema(); }
    private static void InitializeSchema(bool partial = true)
    {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(PwdConnect), CreateEntity, "pwdconnect", "PwdConnect");
      if (!partial && RawSchema.Partial)
      {
        // IHostConnect.Schema is read first, finishing the base schema before the five PwdConnect
        // properties are added.
        var schema = RawSchema.FinishSchema(IHostConnect.Schema);

        // The PwdServer enum is registered as Int32, while the property still exposes the enum.
        SchemaProperties.PwdAPI = schema.AddDataProperty(typeof(Int32), "PwdAPI");
        SchemaProperties.Opt_Impersonate = schema.AddDataProperty(typeof(Bool), "Opt_Impersonate");
        SchemaProperties.Opt_AIMAppID = schema.AddDataProperty(typeof(string), "Opt_AIMAppID");
        SchemaProperties.Opt_AIMDefaultSafe = schema.AddDataProperty(typeof(string), "Opt_AIMDefaultSafe");
        SchemaProperties.Opt_AIMDefaultFolder = schema.AddDataProperty(typeof(string), "Opt_AIMDefaultFolder");
      }
    }
    new internal static EntitySchema RawSchema { get; private set; } = null;
    public new static EntitySchema Schema
    {
      get
      {
        // Reading Schema is what completes setup; the static constructor alone leaves the
        // SchemaProperties fields null.
        InitializeSchema(false);//full initialization to verify that it's ready for use
        return RawSchema;
      }
    }//Schema
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema => Schema;
    /// <summary>
    /// StaticSchema is not virtual, so a call made through a PwdConnect reference returns
    /// PwdConnect's schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema => Schema;
    #endregion Schema
  }
}
