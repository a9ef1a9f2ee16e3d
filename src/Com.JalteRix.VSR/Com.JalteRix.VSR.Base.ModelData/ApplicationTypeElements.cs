/*
 * Parameter types, display attributes and script types as enums; most extra names alias a base
 * member, so many spellings map to one integer, and ToString on such a value may return any of
 * them.
 */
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
        /// <summary>
        /// InParam (8) and OutDataRef (9) have no aliases and no pt-prefixed name.
        /// </summary>
        InParam = 8,
        OutDataRef = 9,
        // names the script library, the service and SRXPSHost use
        Object = ptDefault,
        ParamBind = ptDefault,
        Credentials = ptCredentials,
        PSCredential = ptCredentials,
        PassCred = ptCredentials,
        ParamCT = ptCredentials,
        UserCredentials = ptCredentials,
        MyVSubmitterCredentialType = ptCredentials,
        String = ptString,
        MyStringType = ptString,
        MyElemarStringType = ptString,
        Boolean = ptBool,
        CBool = ptBool,
        MyBooleanType = ptBool,
        MyElemarBooleanType = ptBool,
        Switch = ptSwitch,
        IntNumber = ptNumber,
        MyNumberType = ptNumber,
        Date = ptDate,
        DateTime = ptDate,
        MyDateTimeType = ptDate,
        MyElemarDateType = ptDate,
        SecureString = ptSecureString,
    }

    [Flags]
    public enum ASRDisplayAttributes
    {
        None = 0,
        Password = 0x01,
        Multiline = 0x02,
        HiddenParam = 0x04,
        /// <summary>
        /// Secure is the same bit as Password, so Secure | Multiline equals Password | Multiline,
        /// 0x03.
        /// </summary>
        Secure = Password,
    }

    public enum ScriptType
    {
        Unknown = 0,
        PowerShell = 1,
        VBScript = 2,
        JScript = 3,
        PS1 = PowerShell,
        PSScript = PowerShell,
    }
}
