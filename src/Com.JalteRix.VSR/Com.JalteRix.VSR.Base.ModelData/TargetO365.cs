/*
 * Supplies the hand-written half of TargetO365: default module names applied after the generated
 * constructor empties every field, and fixed answers for how the target is shown and run.
 */
using Com.JalteRix.Util.DynDict;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
    public partial class TargetO365 : TargetServices {

        /// <summary>
        /// The generated constructor runs this as its last step, so these values overwrite its
        /// empty defaults, and ARMModule stays empty. Fields are written directly because the
        /// property setters call SchemaProperties entries that may still be null.
        /// </summary>
        partial void Initialize_TargetO365() {
            this.AADCloud_PROP = AzureADEnv.AzureCloud;
            this.ARMModule_PROP = "";
            this.AADModule_PROP = "AzureAD";
            this.MSModule_PROP = "MsOnline";
            this.SPModule_PROP = "Microsoft.Online.SharePoint.PowerShell";
            this.SBModule_PROP = "SkypeOnlineConnector";
        }

        public override string RT_DisplayValue {
            get {
                if (this.ConnectAzureRM)
                    return "Azure";
                else
                    return "Office 365";
            }
        }

        public override LocalExecutionType LocalKind {
            get {
                return LocalExecutionType.LocalImpersonate;
            }
        }

        public override ConnectionType TargetKind {
            get {
                return ConnectionType.CUSTOM;
            }
        }
    }
}
