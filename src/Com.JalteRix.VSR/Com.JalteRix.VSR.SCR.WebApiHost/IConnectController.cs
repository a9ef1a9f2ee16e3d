using System;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
  /// <summary>
  /// IConnect microapp controller
  /// </summary>
  [AllowRole(Roles = "ConnectEditor")]  
  public class IConnectController : AuthorizedController<IConnect> {
    #region Overrides

    /// <summary>
    /// Gets entities.
    /// </summary>
    /// <remarks>
    /// The GET values / collection method.
    /// </remarks>
    public override IQueryable<IConnect> Get() {
      // IConnect is never queried directly. For a ClassName X the message reads "No X.Get; use
      // IConnectInstance.Get or IConnectSettings.Get instead".
      CtrlHelper.ThrowWebAPIError(string.Format("No {0}.{1}; use IConnectInstance.{2} or IConnectSettings.{2} instead", this.TypeSchema.ClassName, "Get",
        "Get"));

      return null;
    }

    /// <summary>
    /// Loads Entity by key
    /// </summary>
    /// <remarks>
    ///  NOTE: use for Single type call only, for Collections use GetEntities until method search is dependent (with [EnableQuery])
    /// </remarks>
    protected override IConnect GetEntityByKey(long key) {
      // Single-entity reads by key are redirected the same way as Get.
      CtrlHelper.ThrowWebAPIError(string.Format("No {0}.{1}; use IConnectInstance.{2} or IConnectSettings.{2} instead", this.TypeSchema.ClassName, "GetEntityByKey",
        "GetEntityByKey"));

      return null;
    }

    /// <summary>
    /// Returns the microapp's schema
    /// </summary>
    public override EntitySchema TypeSchema {
      get { return IConnect.Schema; }
    }     

    #endregion // Overrides

    public IConnectController(IEntitiesHandler handler)
            : base(handler) {

      // initialize other things
      this.Initialize_IConnectController();
    }


    #region Implementation

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Initialize_IConnectController() {

    }

    #endregion // Implementation
  }
}
