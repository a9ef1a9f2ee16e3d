/*
 * Contract for requesting that configuration be saved; callers get no result.
 */
namespace Com.JalteRix.VSR.BE.ResourceMgr {

    public interface IConfigSaver {
        void RequestSaving();
    }       

}
