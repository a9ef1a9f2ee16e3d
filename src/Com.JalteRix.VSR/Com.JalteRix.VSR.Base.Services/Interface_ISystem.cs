using System;
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface ISystem
    {
        CurrentRoles CreateRoles(string requestor, string auth, List<RoleAssignment> assms, string authSource);

        IEnumerable<TagItem> UNSYNC_GrantTagItems(IEnumerable<string> tagnames);

        /// <summary>
        /// String form of UNSYNC_GrantTagItems: tag names arrive as one list string and the result
        /// is a string rather than TagItem objects.
        /// </summary>
        string UNSYNC_GrantTagNames(string LIST_tagNames);

        bool UNSYNC_ChangeTagName(TagItem tag, string newName);

        bool UNSYNC_DeleteTagItem(TagItem tag);
        
        /// <summary>
        /// EntityType must derive from BaseEntity and implement IIDListTags; other entity types
        /// will not compile against this method.
        /// </summary>
        IEnumerable<TagItem> UNSYNC_GetTagItems<EntityType>() where EntityType:BaseEntity,IIDListTags;
        
        IEnumerable<TagItem> UNSYNC_GetActionTagItems(RequestInfo ReqInfo);

        bool GetJobControlDetails(JobControl jc);

        bool ClearJobControlDetails(JobControl jc);

        bool ChangeGlobalSettings(GlobalSettings settings, GlobalSettings changes);

        String GetInternetProxy();

        /// <summary>
        /// Get and Reset <see cref="SettingsSnapshot"/>
        /// </summary>
        RawData SettingsControl(RequestInfo reqInfo, String Command, int Number, String Data);

        void ReloadScriptLibrary();

        /// <summary>
        /// Change tags on the script library items
        /// </summary>
        bool ChangeScriptTags(ScriptRef script, string IDLIST_TagIDs);

        IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, ScriptRef entity);

        /// <summary>
        /// The checkout flag here pairs with checkin and checkincomment on SetScriptContent; script
        /// content is passed as raw bytes in both directions.
        /// </summary>
        byte[] GetScriptContent(RequestInfo reqInfo, PSScript script, bool checkout);

        void SetScriptContent(RequestInfo reqInfo, PSScript script, byte[] content, bool checkin, string checkincomment);

        PSScript CreateScript(RequestInfo reqInfo, string name, long ownerID, byte[] content);

        string GetScriptHistory(RequestInfo reqInfo, PSScript script);

        /// <summary>
        /// Generic method used to implement/override ChangeOwner actions.
        /// Ensure the entity does not own a target that existed without an owner. If fail: don't change
        /// Ensure the entity does not own a credential shared with another entity. If fail: don't change
        /// </summary>
        void ChangeOwner<EntityType>( RequestInfo reqInfo, EntityType entity, long newOwnerID) where EntityType : BaseOwnedEntity;

    }
}
