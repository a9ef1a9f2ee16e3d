using System;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum ParamType
    {
        ptDefault = 0,
        ptCredentials = 1,
        ptString = 2,
        ptBool = 3,
        ptSwitch = 4,
        ptNumber = 5,
        ptDate = 6,
        ptSecureString = 7,
    }

    [Flags]
    public enum ASRDisplayAttributes
    {
        None = 0,
        Password = 0x01,
        Multiline = 0x02,
    }

    public enum ScriptType
    {
        Unknown = 0,
        PowerShell = 1,
        VBScript = 2,
        JScript = 3,
    }
}
