/*
 * Collects OData action names, as strings of the form "Default.Name", together with classes
 * holding the parameters each action takes. Each nested group class pairs static name fields with
 * nested Params classes. Every Params class implements the empty IODataActionParams interface, so
 * code can accept any of them through one type. Arrays stand for OData collections, while several
 * ID lists are carried as a single string instead. The classes hold data only and check no values,
 * lengths or ranges.
 */
using System;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class _ODataActions
    {
        #region shared interface

        /// <summary>
        /// Marker interface with no members. It only lets the parameter classes below be handled as
        /// one type.
        /// </summary>
        public interface IODataActionParams
        {
        }
        #endregion
        #region Default.CreateAction

        /// <summary>
        /// Groups the names and parameter classes for action items. The region title names only
        /// CreateAction, but it covers all twelve names below.
        /// </summary>
        public class ActionContextItem
        {
            /// <summary>
            /// These fields are static and not readonly, so assigning one changes the name for
            /// every caller in the process.
            /// </summary>
            public static string CreateAction = "Default.CreateAction";
            public static string GetActionUsedBy = "Default.GetActionUsedBy";
            public static string ChangeActionOwner = "Default.ChangeActionOwner";
            public static string ChangeAction = "Default.ChangeAction";
            /// <summary>
            /// Holds the same text as RoleAssignment.UpdateAssignments, so the name alone does not
            /// tell which UpdateAssignmentsParams class goes with a call.
            /// </summary>
            public static string UpdateAssignments = "Default.UpdateAssignments";
            public static string GetOpenActionScript = "Default.GetOpenActionScript";
            public static string GetOpenActionParams = "Default.GetOpenActionParams";
            public static string GetOpenActionValues = "Default.GetOpenActionValues";
            public static string StartActionSimple = "Default.StartActionSimple";
            public static string StartASRAction = "Default.StartASRAction";
            public static string StartASRNamedAction = "Default.StartASRNamedAction";
            public static string StartAction = "Default.StartAction";

            /// <summary>
            /// OwnerID and ScriptID are Int64 and stay 0 when left unset, which is the value of
            /// _WellknownIDs.NullID.
            /// </summary>
            public class CreateActionParams : IODataActionParams
            {
                public string Title { get; set; }
                public Int64 OwnerID { get; set; }
                public string Comment { get; set; }
                public Int64 ScriptID { get; set; }
                /// <summary>
                /// Held as one string rather than an Int64 array, even though the trailing note
                /// describes an Int64 collection. StartActionParams.IDLIST_Targets takes the same
                /// approach.
                /// </summary>
                public string IDLIST_Tags { get; set; } // OData pseudo Collection(Edm.Int64)
            }
            /// <summary>
            /// Owner changes in every group use the same shape: one Int64 NewOwner, left at 0 if
            /// not set.
            /// </summary>
            public class ChangeActionOwnerParams : IODataActionParams
            {
                public Int64 NewOwner { get; set; }
            }
            /// <summary>
            /// Five separate arrays. Nothing in this class ties their lengths together or checks
            /// that they match, and a null array stays null.
            /// </summary>
            public class ChangeActionParams : IODataActionParams
            {
                public Int64[] ScriptParameters { get; set; }   // OData pseudo Collection(Edm.Int64)
                public string[] Values { get; set; }            // OData pseudo Collection(Edm.String)
                public bool[] Hides { get; set; }               // OData pseudo Collection(Edm.Boolean)
                public string[] TypeHints { get; set; }         // OData pseudo Collection(Edm.String)
                public string[] InputRefs { get; set; }         // OData pseudo Collection(Edm.String)
            }
            public class UpdateAssignmentsParams : IODataActionParams
            {
                public Int64[] Assignments { get; set; }        // OData pseudo Collection(Edm.Int64)
            }
            /// <summary>
            /// GetOpenActionScript, GetOpenActionParams and GetOpenActionValues take no parameters,
            /// so their classes are empty but still implement IODataActionParams.
            /// </summary>
            public class GetOpenActionScriptParams : IODataActionParams
            {
            }
            public class GetOpenActionParamsParams : IODataActionParams
            {
            }
            public class GetOpenActionValuesParams : IODataActionParams
            {
            }
            /// <summary>
            /// Shares ScriptParameters, Values, Options and RunFlags with StartActionParams, but
            /// has no target, credential, authentication or timeout members.
            /// </summary>
            public class StartActionSimpleParams : IODataActionParams
            {
                public bool Verbose { get; set; }                   // OData Edm.Boolean
                public Int64[] ScriptParameters { get; set; }       // OData pseudo Collection(Edm.Int64)
                public string[] Values { get; set; }                // OData pseudo Collection(Edm.String)
                public string[] Options { get; set; }               // OData pseudo Collection(Edm.String)
                public int[] RunFlags { get; set; }                 // OData pseudo Collection(Edm.Int32)
            }
            /// <summary>
            /// Identifies targets and parameters by name strings instead of Int64 IDs. ParamNames
            /// and ParamValues are separate arrays, and nothing here checks that their lengths
            /// match.
            /// </summary>
            public class StartASRActionParams : IODataActionParams
            {
                public string[] TargetNames { get; set; }           // OData pseudo Collection(Edm.String)
                public string[] ParamNames { get; set; }            // OData pseudo Collection(Edm.String)
                public string[] ParamValues { get; set; }           // OData pseudo Collection(Edm.String)
                public string[] Options { get; set; }               // OData pseudo Collection(Edm.String)
                public int[] RunFlags { get; set; }                 // OData pseudo Collection(Edm.Int32)
            }
            /// <summary>
            /// Has the same members as StartASRActionParams plus ActionName, which is a string
            /// rather than an ID.
            /// </summary>
            public class StartASRNamedActionParams : IODataActionParams
            {
                public string ActionName { get; set; }              // OData Edm.String
                public string[] TargetNames { get; set; }           // OData pseudo Collection(Edm.String)
                public string[] ParamNames { get; set; }            // OData pseudo Collection(Edm.String)                
                public string[] ParamValues { get; set; }           // OData pseudo Collection(Edm.String)
                public string[] Options { get; set; }               // OData pseudo Collection(Edm.String)
                public int[] RunFlags { get; set; }                 // OData pseudo Collection(Edm.Int32)
            }
            /// <summary>
            /// Every value member has a default when unset: CredID and TimeoutSecs are 0 and the
            /// booleans are false. PSAuth is AuthMethod.Basic, because Basic is the first
            /// AuthMethod member and so equals 0.
            /// </summary>
            public class StartActionParams : IODataActionParams
            {
                public string IDLIST_Targets { get; set; }          // OData Edm.String   we use the custom IDLIST encoding instead of Collection(Edm.Int64) to make it easier
                public Int64 CredID { get; set; }                   // OData Edm.Int64
                public bool PreferMyUserCredential { get; set; }    // OData Edm.Boolean
                /// <summary>
                /// AuthMethod is declared with int as its underlying type, which matches the
                /// Edm.Int32 noted here. For example, Kerberos has the value 4.
                /// </summary>
                public AuthMethod PSAuth { get; set; }              // OData Edm.Int32
                public bool Verbose { get; set; }                   // OData Edm.Boolean
                public bool ReportWidthLarge { get; set; }          // OData Edm.Boolean
                public bool ReportSizeLarge { get; set; }           // OData Edm.Boolean
                public int TimeoutSecs { get; set; }                // OData Edm.Int32
                public Int64[] ScriptParameters { get; set; }       // OData pseudo Collection(Edm.Int64)
                public string[] Values { get; set; }                // OData pseudo Collection(Edm.String)
                public string[] Options { get; set; }               // OData pseudo Collection(Edm.String)
                public int[] RunFlags { get; set; }                 // OData pseudo Collection(Edm.Int32)
            }
        }

        #endregion
        #region Default.CreateTarget and related

        /// <summary>
        /// CreateTargetParams takes TagNames as a string array, unlike CreateSelectionParams, whose
        /// TagNames is a single string.
        /// </summary>
        public class TargetItem
        {
            public static string CreateTarget = "Default.CreateTarget";
            public static string GetTargetUsedBy = "Default.GetTargetUsedBy";
            public static string ChangeTargetOwner = "Default.ChangeTargetOwner";
            public class CreateTargetParams : IODataActionParams
            {
                public string DisplayName { get; set; }
                public Int64 OwnerID { get; set; }
                public string ComputerName { get; set; }
                public string Comment { get; set; }
                public string[] TagNames { get; set; }      // OData knows Collection(Edm.String)
            }
            public class ChangeTargetOwnerParams : IODataActionParams
            {
                public Int64 NewOwner { get; set; }
            }
        }

        #endregion
        #region Default.GetMyReports

        /// <summary>
        /// Holds one name, GetMyReports. Its parameter class takes a single Int64 ActionID, which
        /// is 0 when unset.
        /// </summary>
        public class JobControl
        {
            public static string GetMyReports = "Default.GetMyReports";
            public class GetMyReportsParams : IODataActionParams
            {
                public Int64 ActionID { get; set; }
            }
        }

        #endregion
        #region Default.ReloadScriptLibrary

        /// <summary>
        /// Of the four names in this group, only ChangeScriptOwner has a parameter class here.
        /// </summary>
        public class ScriptRef
        {
            public static string ReloadScriptLibrary = "Default.ReloadScriptLibrary";
            public static string GetScriptJobControls = "Default.GetScriptJobControls";
            public static string GetScriptUsedBy = "Default.GetScriptUsedBy";
            public static string ChangeScriptOwner = "Default.ChangeScriptOwner";
            public class ChangeScriptOwnerParams : IODataActionParams
            {
                public Int64 NewOwner { get; set; }
            }
        }

        #endregion
        #region Default.GetScriptContent and more

        /// <summary>
        /// SetScriptContent and CreateScript both carry the script content as a string in
        /// ContentBase64, not as bytes. GetScriptContent takes a Lock flag, while SetScriptContent
        /// takes Unlock.
        /// </summary>
        public class PSScript
        {
            public static string GetScriptContent = "Default.GetScriptContent";
            public static string SetScriptContent = "Default.SetScriptContent";
            public static string GetMyScripts = "Default.GetMyScripts";
            public static string CreateScript = "Default.CreateScript";
            public static string GetScriptHistory = "Default.GetScriptHistory";

            public class GetScriptContentParams : IODataActionParams
            {
                public bool Lock { get; set; }
            }
            public class SetScriptContentParams : IODataActionParams
            {
                public string ContentBase64 { get; set; }
                public bool Unlock { get; set; }
                public string CIComment { get; set; }
            }
            /// <summary>
            /// Unlike CreateActionParams, tags here are RT_Tags, a plain string, and no rule for
            /// separating several tags is set in this class.
            /// </summary>
            public class CreateScriptParams : IODataActionParams
            {
                public string Name { get; set; }
                public Int64 OwnerID { get; set; }
                public string RT_Tags { get; set; }
                public string ContentBase64 { get; set; }
            }
        }

        #endregion
        #region Default.CreateUserCredentials and related items

        /// <summary>
        /// All CreateUserCredentialsParams members are strings except the Int64 OwnerID.
        /// ChangeCredOwnerParams has the same single NewOwner shape as the other owner-change
        /// classes.
        /// </summary>
        public class UserCredentials
        {
            public static string CreateUserCredentials = "Default.CreateUserCredentials";
            public static string GetCredUsedBy = "Default.GetCredUsedBy";
            public static string ChangeCredOwner = "Default.ChangeCredOwner";
            public class CreateUserCredentialsParams : IODataActionParams
            {
                public string DisplayName { get; set; }
                public Int64 OwnerID { get; set; }
                public string Username { get; set; }
                public string Domain { get; set; }
                public string CredManKey { get; set; }
                public string RT_Password { get; set; }
                public string RT_Tags { get; set; }
            }
            public class ChangeCredOwnerParams : IODataActionParams
            {
                public Int64 NewOwner { get; set; }
            }
        }
        #endregion
        #region Default.GetActionTagItems and related items

        /// <summary>
        /// CreateTagItems takes an array of display names. The four Get…TagItems actions, one per
        /// item kind, take no parameters and have empty classes.
        /// </summary>
        public class TagItem
        {
            public static string CreateTagItems = "Default.CreateTagItems";
            public static string GetActionTagItems = "Default.GetActionTagItems";
            public static string GetCredentialTagItems = "Default.GetCredentialTagItems";
            public static string GetScriptTagItems = "Default.GetScriptTagItems";
            public static string GetTargetTagItems = "Default.GetTargetTagItems";
            public class CreateTagItemsParams : IODataActionParams
            {
                /// <summary>
                /// A null or empty array is kept as is, and nothing here removes duplicate names.
                /// </summary>
                public string[] DisplayNames { get; set; }
            }
            public class GetActionTagItemsParams : IODataActionParams
            {
            }
            public class GetCredentialTagItemsParams : IODataActionParams
            {
            }
            public class GetScriptTagItemsParams : IODataActionParams
            {
            }
            public class GetTargetTagItemsParams : IODataActionParams
            {
            }
        }
        #endregion
        #region Default.ValidateLicense ... LicInfo

        /// <summary>
        /// ValidateLicense takes no parameters, so its class is empty.
        /// </summary>
        public class LicInfo
        {
            public static string ValidateLicense = "Default.ValidateLicense";

            public class ValidateLicenseParams : IODataActionParams
            {
            }
        }
        #endregion
        #region Default.ValidateClaimData and related items         RoleAssignment

        /// <summary>
        /// ValidateClaimDataParams and CreateAccountParams both carry ActionIDs as one string,
        /// while UpdateAssignmentsParams here uses an Int64 array for Assignments.
        /// </summary>
        public class RoleAssignment
        {
            public static string ValidateClaimData = "Default.ValidateClaimData";
            public static string CreateAccount = "Default.CreateAccount";
            public static string UpdateAssignments = "Default.UpdateAssignments";

            public class ValidateClaimDataParams : IODataActionParams
            {
                public string DisplayName { get; set; }
                public string ClaimValue { get; set; }
                public string ActionIDs { get; set; }
            }

            public class CreateAccountParams : IODataActionParams
            {
                public Int64 RoleID { get; set; }
                public string DisplayName { get; set; }
                /// <summary>
                /// When Scope is not set it holds ClaimsBased, the first ClaimScope member.
                /// </summary>
                public ClaimScope Scope { get; set; }
                public string Domain { get; set; }
                public string ClaimName { get; set; }
                public string ClaimValue { get; set; }
                public string ClaimType { get; set; }
                public string ActionIDs { get; set; }
            }

            /// <summary>
            /// Differs from ActionContextItem.UpdateAssignmentsParams by the extra ActionID, even
            /// though both go with the same action name.
            /// </summary>
            public class UpdateAssignmentsParams : IODataActionParams
            {
                public Int64 ActionID { get; set; }
                public Int64[] Assignments { get; set; }        // OData pseudo Collection(Edm.Int64)
            }
        }
        #endregion
        #region Default.CreateSelection and related items       ISelection

        /// <summary>
        /// ISelection is a class nested in _ODataActions, not an interface. It groups the selection
        /// action names with their parameter classes.
        /// </summary>
        public class ISelection
        {
            public static string CreateSelection = "Default.CreateSelection";
            public static string GetSelectionUsedBy = "Default.GetSelectionUsedBy";
            public static string ChangeSelectionOwner = "Default.ChangeSelectionOwner";

            public class CreateSelectionParams : IODataActionParams
            {
                /// <summary>
                /// Type is a free string, and no enum or check limits its values here.
                /// </summary>
                public string Type { get; set; }
                public string DisplayName { get; set; }
                public Int64 OwnerID { get; set; }
                public string Comment { get; set; }
                public string TagNames { get; set; }
            }

            public class ChangeSelectionOwnerParams : IODataActionParams
            {
                public Int64 NewOwner { get; set; }
            }
        }
        #endregion
    }
}
