/*
 * Integer enums for actions: implication type, payload kind, connection type, auto-run flags, and
 * sync action and mode, with aliases that reuse existing values.
 */
using System;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum ImplicationType
    {
        Never = 0,
        OnError = 1,
        OnSuccess = 2,
        Always = 3,
    }

    public enum PayloadKind
    {
        pldPSScript = 0,
        pldScriptRef = 1,
        pldScriptBlock = 2,
        pldScriptFunction = 3,
        // names the service and SRXPSHost use
        Script = pldPSScript,
        ScriptFile = pldPSScript,
        Cmdlet = pldScriptRef,
        ScriptBlock = pldScriptBlock,
        Function = pldScriptFunction,
        ScriptFunction = pldScriptFunction,
    }

    public enum ConnectionType
    {
        WSMAN = 0,
        LOCAL = 1,
        CUSTOM = 2,
        EXCHANGE = 3,
    }

    /// <summary>
    /// Members combine by bitwise OR, e.g. RunOnce | RunStartup is 0x05, and None, 0, means no bit
    /// is set.
    /// </summary>
    [Flags]
    public enum ActionAutoRunFlags
    {
        None = 0x00,
        RunOnce = 0x01,
        RunInitially = 0x02,
        RunStartup = 0x04,
    }

    public enum ActionSyncAction
    {
        asaCancel = 0,
        asaCancelSuccess = 1,
        asaQueue = 2,
        RESTART = 3
    }

    public enum ActionSyncMode
    {
        asmOff = 0,
        asmSameAction = 1,
        asmSameScript = 2,
        ALLINPARALLEL = 3,
        NONE = asmOff
    }
}
