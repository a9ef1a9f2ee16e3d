/*
 * Builds and maintains the entity records for a script library: script files, functions inside
 * them, module functions and their parameters, plus cleanup of records whose files are gone.
 * Parser output (ParseResult, AnalyzedParameter) or existing raw entities are copied into private
 * entities in the target EntityContext. Each record is then connected to a proxy through
 * ProxyHelper.ConnectProxy and, when newly created, published. For parameters the order matters:
 * RawType must be filled before SetParamType maps it to a ParamType and implied validation, and
 * DefaultValueRawType must be set before FixDefaultValue decides on quoting. A caller-supplied
 * Stats object collects counts of new scripts, functions, cmdlets, parameters and proxies across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.PowerShell;
using static Com.JalteRix.Util.PowerShell.ScriptParser;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary
{
  public static partial class ScriptRefHelper
  {
    public static readonly string STR_TAG       = "#ASR";
    public static readonly string STR_PARAM     = "Parameter:";
    public static readonly string STR_TYPE      = "Type:";
    public static readonly string STR_DESC      = "Description:";


    /// <summary>
    /// Checks every ScriptRef in the context, including only PSScript and ScriptFunction instances,
    /// and deletes those that have a proxy and a non-blank FilePath whose file no longer exists.
    /// Entries with no proxy or a blank path are left alone. Returns how many were deleted; 0 when
    /// nothing is missing.
    /// </summary>
    public static int CheckScripts ( EntityContext ctx )
    {
      int cnt = 0;

      List<ScriptRef> scriptlist = ctx.GetEntities<ScriptRef>(false).ToList(); 
      foreach (ScriptRef script in scriptlist)
      {

        if (script is PSScript || script is ScriptFunction)
        {
          string path = script.FilePath;

          var proxy = script.MyScriptProxy;

          if (proxy != null && !string.IsNullOrWhiteSpace(path) && !System.IO.File.Exists(path))
          {
            Log.ASR.WarnFormat("{0} missing: {1} ({2})", script, script.FQScriptName, path);
            // Unlinking runs before the delete, so the proxy and the parameter proxies are flagged
            // as missing and detached while the entity is still in the context.
            ScriptRefHelper.UnlinkScript(script, proxy);

            cnt++;
            int num = ctx.DeleteEntity(script);
            // The log treats the count returned by DeleteEntity as including the script itself, so
            // one is subtracted to report only its parameters; a return of 4 logs 3 parameters.
            Log.ASR.WarnFormat("{0} with {1} parameters deleted.", script, num - 1);
          }
        }

      }
      return cnt;
    }

    /// <summary>
    /// The proxy is flagged RT_RefMissing before the script's link to it is cleared, so the proxy
    /// object itself records that its script vanished. Parameters are then detached the same way.
    /// </summary>
    internal static void UnlinkScript ( ScriptRef script, ScriptProxy proxy )
    {
      //Invalidate proxy!
      proxy.RT_RefMissing = true;

      Log.ASR.WarnFormat("Unlinking script {0}: {1}... ({2})", script.ToStringD(), script.GUID, script.FilePath);
      script.SetMyScriptProxy(null);

      //Unlink params
      UnlinkScriptParameters(script.MyScriptParameters);
    }

    /// <summary>
    /// Parameters without a proxy are skipped; each remaining one gets its proxy flagged as missing
    /// and then unlinked. An empty sequence does nothing.
    /// </summary>
    public static void UnlinkScriptParameters ( IEnumerable<ScriptParameter> parms )
    {
      foreach (var parm in parms)
      {
        var parmProxy = parm.MyParamProxy;
        if (parmProxy != null)
        {
          //Invalidate proxy!
          parmProxy.RT_RefMissing = true;

          Log.ASR.WarnFormat("Unlinking parameter {0}... ({1})", parm.ToStringD(), parm.GUID);
          parm.SetMyParamProxy(null);
        }
      }
    }

    /// <summary>
    /// Finds a ScriptRef by GUID, compared case-insensitively, so "ABC" and "abc" match. More than
    /// one hit only trips a debug assertion; the first match is returned, or null when none exists.
    /// </summary>
    static ScriptRef _GetScriptRef ( EntityContext tgtCtx, string GUID )
    {
      var scripts =
        tgtCtx.GetEntities<ScriptRef>(false).Where(s => s.GUID.Equals(GUID, StringComparison.OrdinalIgnoreCase)).ToList();
      Log.ASR.DbgAssertFormat(scripts.Count <= 1, "{0} ScriptRef instances matching GUID {1}: {2}", scripts.Count, GUID,
                              scripts.AsLogList());

      return scripts.FirstOrDefault();
    }

    /// <summary>
    /// Copies the proxy's serialized tag list onto the script. Returns false without changing
    /// anything when the zombie assertion fails or the proxy carries no non-blank tags.
    /// </summary>
    internal static bool SetTagsFromProxy ( ScriptRef script )
    {
      if (!Log.ASR.DbgAssertFormat(!script.IsZombie(), "{0} ScriptRef instance zombie!", script))
        return false;

      ScriptProxy proxy = script.MyScriptProxy;
      if (string.IsNullOrWhiteSpace(proxy.IDLIST_Tags))
        return false;

      script.IDLIST_Tags = proxy.IDLIST_Tags;
      return true;
    }

    /// <summary>
    /// Writes the initial tags onto the script, adding the query tag when the name starts with QUY_
    /// or QRY_ in any case; for example "qry_users.ps1" gains the query tag. The tags are written
    /// even when the zombie check fails or the name is empty, just without the prefix check.
    /// </summary>
    internal static bool SetTagsFromName ( ScriptRef script, string name, IEnumerable<TagItem> initial )
    {
      if (Log.ASR.DbgAssertFormat(!script.IsZombie(), "{0} ScriptRef instance zombie!", script) 
         && !string.IsNullOrEmpty(name))
      {
        if (name.StartsWith("QUY_", StringComparison.OrdinalIgnoreCase) ||
            name.StartsWith("QRY_", StringComparison.OrdinalIgnoreCase))
        {
          initial = ModelHelper.AddTag(initial, WellKnownIDs.ID_TAG_QUERY, script.GetContext());
        }
      }

      script.IDLIST_Tags = IDList.ToSerializedIDs(initial, true);
      // True when at least one tag ended up in the list, counting an added query tag.
      return initial.Count() > 0;
    }

    /// <summary>
    /// Derives the script type from the file extension, compared lowercased, so "Run.PS1" becomes
    /// PS1. A file with no extension gives an empty string and falls to Unknown.
    /// </summary>
    static void _GetType ( PSScript script )
    {
      string ext = Path.GetExtension(script.FilePath);

      switch (ext.ToLowerInvariant())
      {
        case ".ps1":
          script.Type = ScriptType.PS1;
          break;
        case ".vbs":
          script.Type = ScriptType.VBScript;
          break;
        default:
          script.Type = ScriptType.Unknown;
          Log.ASR.DbgAssertFormat("Found unknown script type in file: {0}", script.FilePath);
          break;
      }
    }

    /// <summary>
    /// Creates a private, unpublished PSScript; the caller decides when to publish. The full path
    /// doubles as the callable name.
    /// </summary>
    internal static PSScript CreateNewPSScript ( EntityContext ctx, string path, string name, string GUID )
    {
      PSScript script = ctx.CreatePrivateEntity<PSScript>();
      script.GUID = GUID;
      script.DisplayName   = name;
      script.FilePath      = path;
      script.CallableName  = path;
      script.FQScriptName  = name;

      //Type
      _GetType(script);

      return script;
    }


    /// <summary>
    /// Fills a script parameter from parser output while keeping its existing Name and DisplayName,
    /// then maps its raw type. SecureString parameters are flagged for secure display. Returns what
    /// ConnectProxy returns for the parameter proxy.
    /// </summary>
    internal static bool FillParam ( EntityContext tgtCtx, ScriptParameter para, AnalyzedParameter item )
    {
      if (!string.IsNullOrEmpty(item.ChoiceName))
      {
        para.ASRChoiceRef = item.ChoiceName;
      }

      // Must run before SetParamType, because it is what sets RawType from the parsed item.
      _FillParam(para, para.Name, para.DisplayName, item);

      SetParamType(para);

      if (para.ParamType == ParamType.SecureString)
      {
        para.AddASRDisplayFlag(ASRDisplayAttributes.Secure);
      }

      if (!string.IsNullOrEmpty(para.DefaultValue))
      {
        // Defaults of SecureString and DateTime parameters are cleared rather than kept; any other
        // type keeps its default.
        if (para.ParamType == ParamType.SecureString || para.ParamType == ParamType.DateTime)
        {
          para.DefaultValue = "";
        }
      }

      return ProxyHelper.ConnectProxy<ParamProxy>(tgtCtx, para, para.DisplayName, para.GUID, 
        ScriptParameter.SchemaProperties.MyParamProxy, true, true);
    }

    /// <summary>
    /// Copies parsed attributes onto a parameter. Display hints are added one string at a time to
    /// whatever the parameter already holds.
    /// </summary>
    static void _FillParam ( ScriptParameter para, string paraName, string displayName, AnalyzedParameter item )
    {
      para.Name            = paraName;
      para.DisplayName     = displayName;
      para.Description     = item.Description;
      para.Order           = item.Order;
      para.IsMandatory     = item.Mandatory;

      foreach (string disp in item.ASRDisplay)
      {
        para.AddASRDisplayFromString(disp);
      }

      para.ValidateSet               = item.ValidateSet;
      para.ValidatePattern           = item.ValidatePattern;
      para.ValidatePatternOptions    = item.ValidatePatternOptions;
      para.ValidateRangeMin          = item.ValidateRangeMin;
      para.ValidateRangeMax          = item.ValidateRangeMax;
      para.ValidateLengthMin         = item.ValidateLengthMin;
      para.ValidateLengthMax         = item.ValidateLengthMax;
      // RawType and DefaultValueRawType are overwritten only when the parser supplied them, so a
      // value set earlier survives a missing type.
      if (item.Type != null)
      {
        para.RawType                 = item.Type;
      }
      if (item.DefaultValueType != null)
      {
        para.DefaultValueRawType     = item.DefaultValueType;
      }
      // Runs after DefaultValueRawType is set because FixDefaultValue reads it from the parameter
      // to decide whether to quote.
      para.DefaultValue              = FixDefaultValue(item.DefaultValue, para);
      // Parameter set names are stored newline-separated, both for sets the parameter belongs to
      // and sets where it is mandatory.
      para.CompileToParameterSetString(ScriptParameter.SchemaProperties.LIST_ParamSetFilter, item.ForParameterSets, "\n");

      para.CompileToParameterSetString(ScriptParameter.SchemaProperties.LIST_MandatoryParamSetFilter, 
        item.MandatoryForParamSets, "\n");
    }

    /// <summary>
    /// Copies every field from an existing raw parameter entity, including the already compiled
    /// parameter set filter lists.
    /// </summary>
    static void _FillParam ( ScriptParameter para, ScriptParameter rawSource )
    {
      para.Name            = rawSource.Name;
      para.DisplayName     = rawSource.DisplayName;
      para.Description     = rawSource.Description;
      para.Order           = rawSource.Order;
      para.IsMandatory     = rawSource.IsMandatory;

      para.ASRDisplay      = rawSource.ASRDisplay;
      para.ValidateSet     = rawSource.ValidateSet;
      para.ValidatePattern        = rawSource.ValidatePattern;
      para.ValidatePatternOptions = rawSource.ValidatePatternOptions;
      para.ValidateRangeMin       = rawSource.ValidateRangeMin;
      para.ValidateRangeMax       = rawSource.ValidateRangeMax;
      para.ValidateLengthMin      = rawSource.ValidateLengthMin;
      para.ValidateLengthMax      = rawSource.ValidateLengthMax;
      para.RawType                = rawSource.RawType;
      para.DefaultValueRawType    = rawSource.DefaultValueRawType;
      // The default is passed through FixDefaultValue again; a value that was quoted before starts
      // and ends with a quote and is returned unchanged by Quoted.
      para.DefaultValue           = FixDefaultValue(rawSource.DefaultValue, rawSource);
      para.LIST_ParamSetFilter    = rawSource.LIST_ParamSetFilter;
      para.LIST_MandatoryParamSetFilter = rawSource.LIST_MandatoryParamSetFilter;
    }

    /// <summary>
    /// Maps RawType to a ParamType. A trailing "[]" marks an array and is stripped before matching,
    /// so "Int16[]" gives IsArray true and IntNumber with range -32768..32767. Names match
    /// case-insensitively in short or System-qualified form. Anything unrecognised, or an empty
    /// name, becomes Object.
    /// </summary>
    internal static void SetParamType ( ScriptParameter para )
    {
      string st = para.RawType.Trim();

      if (st.EndsWith("[]"))
      {
        para.IsArray = true;
        st = st.Substring(0, st.Length - 2);
      }
      else
      {
        para.IsArray = false;
      }

      if (!string.IsNullOrEmpty(st))
      {
        if (st.Equals(STR_CREDENTIALS, StringComparison.OrdinalIgnoreCase) ||
            st.Equals(STR_PSCREDENTIAL, StringComparison.OrdinalIgnoreCase) ||
            st.Equals(STR_FPSCREDENTIAL, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.Credentials;
        }
        else if (st.Equals(STR_SECURESTRING, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FSECURESTRING, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.SecureString;
        }
        else if (st.Equals(STR_DATETIME, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FDATETIME, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.DateTime;
        }
        else if (st.Equals(STR_STRING, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FSTRING, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.String;
        }
        else if (st.Equals(STR_BOOL, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_BOOLEAN, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FBOOLEAN, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.Boolean;
          // Boolean and switch parameters get a fixed choice set of $true and $false, replacing
          // any ValidateSet already on the parameter.
          para.ValidateSet = "$true\n$false";
        }
        else if (st.Equals(STR_SWITCH, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FSWITCH, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_PSSWITCH, StringComparison.OrdinalIgnoreCase))
        {
          para.ParamType = ParamType.Switch;
          para.ValidateSet = "$true\n$false";
        }
        else if (st.Equals(STR_INT32, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FINT32, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_UINT32, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FUINT32, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_INT64, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FINT64, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_UINT64, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FUINT64, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_INT16, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FINT16, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_UINT16, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_FUINT16, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_INT, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_UINT, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_LONG, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_ULONG, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_BYTE, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_SBYTE, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_SHORT, StringComparison.OrdinalIgnoreCase) ||
                 st.Equals(STR_USHORT, StringComparison.OrdinalIgnoreCase))
        {
          // All listed integer widths share IntNumber; only the 8- and 16-bit names add a value
          // range, while Int32, Int64 and their unsigned forms add none.
          para.ParamType = ParamType.IntNumber; 
          
          if (st.Equals(STR_BYTE, StringComparison.OrdinalIgnoreCase))
          {
            para.AddValidateRange(0, 255);
          }

          if (st.Equals(STR_SBYTE, StringComparison.OrdinalIgnoreCase))
          {
            para.AddValidateRange(-128, 127);
          }

          if (st.Equals(STR_SHORT, StringComparison.OrdinalIgnoreCase) ||
              st.Equals(STR_INT16, StringComparison.OrdinalIgnoreCase) ||
              st.Equals(STR_FINT16, StringComparison.OrdinalIgnoreCase))
          {
            para.AddValidateRange(-32768, 32767);
          }

          if (st.Equals(STR_USHORT, StringComparison.OrdinalIgnoreCase) ||
              st.Equals(STR_UINT16, StringComparison.OrdinalIgnoreCase) ||
              st.Equals(STR_FUINT16, StringComparison.OrdinalIgnoreCase))
          {
            para.AddValidateRange(0, 65535);
          }
        }
        else
        {
          para.ParamType = ParamType.Object;  // use as it is
        }
      }
      else
      {
        para.ParamType = ParamType.Object; // use as it is
      }

      // A scalar Object parameter is promoted by its validation attributes: a range makes it
      // IntNumber, a length makes it String. When both exist the length check runs last, so String
      // wins.
      if (!para.IsArray && para.ParamType == ParamType.Object)
      {
        if (para.HasValidateRange())
        {
          para.ParamType = ParamType.IntNumber;
        }
        if (para.HasValidateLength())
        {
          para.ParamType = ParamType.String;
        }
      }
    }

    public static readonly int MAX_LINES = 50;

    /// <summary>
    /// Type names compared against a parameter's RawType and DefaultValueRawType; each .NET type
    /// appears under its short, System-qualified or language keyword form.
    /// </summary>
    public static readonly string STR_CREDENTIALS     = "Credentials";
    public static readonly string STR_VALIDATESET     = "ValidateSet";
    public static readonly string STR_CHOICE          = "Choice";
    public static readonly string STR_PSCREDENTIAL    = "PSCredential";
    public static readonly string STR_FPSCREDENTIAL   = "System.Management.Automation.PSCredential";
    public static readonly string STR_STRING          = "String";
    public static readonly string STR_FSTRING         = "System.String";
    public static readonly string STR_BOOL            = "bool";
    public static readonly string STR_BOOLEAN         = "Boolean";
    public static readonly string STR_FBOOLEAN        = "System.Boolean";
    public static readonly string STR_SWITCH          = "SwitchParameter";
    public static readonly string STR_FSWITCH         = "System.Management.Automation.SwitchParameter";
    public static readonly string STR_PSSWITCH        = "Switch";
    public static readonly string STR_SECURESTRING    = "SecureString";
    public static readonly string STR_FSECURESTRING   = "System.Security.SecureString";
    public static readonly string STR_DATETIME        = "DateTime";
    public static readonly string STR_FDATETIME       = "System.DateTime";

    public static readonly string STR_INT32           = "Int32";
    public static readonly string STR_FINT32          = "System.Int32";
    public static readonly string STR_UINT32          = "UInt32";
    public static readonly string STR_FUINT32         = "System.UInt32";
    public static readonly string STR_INT64           = "Int64";
    public static readonly string STR_FINT64          = "System.Int64";
    public static readonly string STR_UINT64          = "UInt64";
    public static readonly string STR_FUINT64         = "System.UInt64";
    public static readonly string STR_INT16           = "Int16";
    public static readonly string STR_FINT16          = "System.Int16";
    public static readonly string STR_UINT16          = "UInt16";
    public static readonly string STR_FUINT16         = "System.UInt16";
    public static readonly string STR_INT             = "int";
    public static readonly string STR_UINT            = "uint";
    public static readonly string STR_BYTE            = "byte";
    public static readonly string STR_SBYTE           = "sbyte";
    public static readonly string STR_SHORT           = "short";
    public static readonly string STR_USHORT          = "ushort";
    public static readonly string STR_LONG            = "long";
    public static readonly string STR_ULONG           = "ulong";
    
    /// <summary>
    /// Quotes a default value only when its declared default type is String or System.String and
    /// differs from the parameter's RawType. With RawType "Object", default type "String" and value
    /// abc the result is 'abc'; with RawType "string" it stays abc. An empty value or no default
    /// type returns the value unchanged.
    /// </summary>
    static string FixDefaultValue ( string value, ScriptParameter para )
    {
      if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(para.DefaultValueRawType))
        return value;

      string sdef = para.DefaultValueRawType;

      if (sdef.Equals(STR_STRING, StringComparison.OrdinalIgnoreCase) || 
          sdef.Equals(STR_FSTRING, StringComparison.OrdinalIgnoreCase))
      {
        // The comparison is on the literal names, so default type "System.String" against RawType
        // "String" still counts as different and is quoted.
        if (!sdef.Equals(para.RawType, StringComparison.OrdinalIgnoreCase))
          return Quoted(value);
      }

      return value;
    }

    /// <summary>
    /// Wraps a value in single quotes, or in double quotes when it contains a single quote: it's
    /// becomes "it's". A value that already starts or ends with either quote is returned as is.
    /// </summary>
    static string Quoted ( string value )
    {
      if (string.IsNullOrEmpty(value))
        return value;

      if (value.StartsWith("'") || value.StartsWith("\"") || value.EndsWith("'") || value.EndsWith("\""))
        return value;

      if (value.Contains("'"))
        return "\"" + value + "\"";

      return "'" + value + "'";
    }

    /// <summary>
    /// Copies non-blank help sections onto the script and leaves existing values for blank ones.
    /// </summary>
    internal static void SetDescriptionFields ( ScriptRef script, ParseResult parse )
    {
      if (!string.IsNullOrWhiteSpace(parse.Synopsis))
      {
        script.HelpSynopsis = parse.Synopsis;
      }
      if (!string.IsNullOrWhiteSpace(parse.Description))
      {
        script.HelpDescription = parse.Description;
      }
      if (!string.IsNullOrWhiteSpace(parse.Notes))
      {
        script.HelpNotes = parse.Notes;
      }
      if (!string.IsNullOrWhiteSpace(parse.Component))
      {
        script.HelpComponent = parse.Component;
      }

      // Unlike the help fields, Comment is always reset: the synopsis, else the truncated
      // description, else empty.
      if (!string.IsNullOrWhiteSpace(parse.Synopsis))
      {
        script.Comment = parse.Synopsis;
      }
      else if (!string.IsNullOrWhiteSpace(parse.Description))
      {
        script.Comment = StrHelper.Truncate(parse.Description);
      }
      else
      {
        script.Comment = string.Empty;
      }
    }

    /// <summary>
    /// Finds or creates the PSScript for a file in a folder, using the folder's GUID and spec for
    /// the file name. Path, names, category, type and proxy are refreshed on every call, existing
    /// or new. Only a new script is counted and published, and isNew tells the caller which case
    /// happened.
    /// </summary>
    internal static PSScript GrantScript ( EntityContext tgtCtx, FileInfo fi, ScriptFolder folder, Stats stats, out bool isNew )
    {
      string GUID = folder.GetScriptGUID(fi.Name);
      string FQName = folder.GetScriptSpec(fi.Name);
      isNew = false;

      PSScript script = _GetScriptRef<PSScript>(tgtCtx, GUID, FQName);
      if (script == null)
      {
        script = CreateNewPSScript(tgtCtx, fi.FullName, fi.Name, GUID);
        isNew = true;
        stats.NewPSScriptNum++;
      }

      script.DisplayName   = fi.Name;
      script.FilePath      = fi.FullName;
      script.CallableName  = fi.FullName;
      script.FQScriptName  = FQName;
      
      // Category rule: a folder whose first hierarchy element is Sample wins over the Pester
      // suffix, so Sample/x.Tests.ps1 is filed under Samples.
      string first = folder.Hierarchy.FirstOrDefault();
      if (!string.IsNullOrEmpty(first) && first.Equals("Sample", StringComparison.OrdinalIgnoreCase))
      {
        script.Category = "Samples";
      }
      else if (fi.Name.EndsWith(".Tests.ps1", StringComparison.OrdinalIgnoreCase))
      {
        script.Category = "Pester";
      }
      else
      {
        script.Category = "ScriptLibrary";
      }

      //Type
      _GetType(script);

      //Proxy
      if (ProxyHelper.ConnectProxy<ScriptProxy>(tgtCtx, script, script.FQScriptName, script.GUID, ScriptRef.SchemaProperties.MyScriptProxy, true, false))
      {
        stats.NewProxyNum++;
      }

      // Publishing comes after the proxy connection, so a new script is published only once fully
      // filled.
      if (isNew)
      {
        script.Publish();
      }
      return script;
    }

    /// <summary>
    /// Finds or creates the ScriptFunction for a function parsed out of a parent script. Its GUID
    /// is combined from the parent GUID and function name, and its names are joined with a colon,
    /// so parent FQ name "Tools.ps1" and function "Get-X" give "Tools.ps1:Get-X". File, version and
    /// owner come from the parent.
    /// </summary>
    internal static ScriptFunction GrantScriptFunction ( EntityContext tgtCtx, ParseResult func, ScriptRef parent, Stats stats, out bool isNew )
    {
      string GUID = ScriptFolder.CombineToGUID(parent.GUID, func.Name);
      string FQName = string.Join(":", parent.FQScriptName, func.Name);
      isNew = false;

      ScriptFunction script = _GetScriptRef<ScriptFunction>(tgtCtx, GUID, FQName);
      if (script == null)
      {
        script = tgtCtx.CreatePrivateEntity<ScriptFunction>();
        script.GUID = GUID;
        isNew = true;
        stats.NewFunctionNum++;
      }

      script.DisplayName   = string.Join(":", parent.DisplayName, func.Name);
      script.FilePath      = parent.FilePath;
      script.CallableName  = func.Name;
      script.FQScriptName  = FQName;

      script.ParentScript  = parent;
      script.Category    = "ScriptLibrary";
      script.Type        = ScriptType.PS1;

      //Proxy
      if (ProxyHelper.ConnectProxy<ScriptProxy>(tgtCtx, script, script.FQScriptName, script.GUID, ScriptRef.SchemaProperties.MyScriptProxy, true, false, parent.MyOwner_ID))
      {
        stats.NewProxyNum++;
      }

      script.ScriptVersion = parent.ScriptVersion;
      ModelHelper.SetStrCollProp(script, ScriptRef.SchemaProperties.LIST_OutputTypes, func.OutputTypes, ",");
      script.CompileToParameterSetString(ScriptRef.SchemaProperties.LIST_ParameterSets, func.ParameterSets, "\n");
      if (!string.IsNullOrEmpty(func.DefaultParameterSet))
      {
        script.DefaultParamSet = func.DefaultParameterSet;
      }

      // Clears any earlier error text on the function for this refresh.
      script.RT_ErrorMsg = "";

      SetDescriptionFields(script, func);

      script.SetScriptOwner(parent.GetScriptOwner(), tgtCtx);

      if (isNew)
      {
        script.Publish();
      }
      return script;
    }

    /// <summary>
    /// Builds the cache file path for a module: modulename plus ".xml" combined with the folder.
    /// Returns an empty string for an empty module name, or when combining throws, which is logged.
    /// </summary>
    public static string GetModuleCacheName ( string modulesfolder, string modulename )
    {
      try
      {
        if (!string.IsNullOrEmpty(modulename))
        {
          return Path.Combine(modulesfolder, modulename + ".xml");
        }
      }
      catch (Exception ex)
      {
        Log.ASR.ErrorFormat(ex, "Module '{0}': Error combining module name to base path '{1}'", modulename, modulesfolder);
      }

      return "";
    }

    /// <summary>
    /// Trims the spec and keeps only its last path segment, so a spec ending in "Modules\Foo" gives
    /// "Foo". When GetFileName throws, the error is logged and the trimmed spec is returned. Blank
    /// input gives an empty string.
    /// </summary>
    public static string GetModuleName ( string modulespec )
    {
      if (string.IsNullOrWhiteSpace(modulespec))
        return "";

      string name = modulespec.Trim();
      try
      {
        name = System.IO.Path.GetFileName(name);
      }
      catch ( Exception ex )
      {
        Log.ASR.ErrorFormat(ex, "Error getting module name for '{0}' - use as-is.", name);
      }
      return name;
    }

    /// <summary>
    /// Creates a new ScriptRef copying a raw module function, keeping its GUID. An existing entity
    /// with that GUID only triggers a debug assertion; a new one is still created and counted.
    /// </summary>
    internal static ScriptRef FromRawModuleFunction ( EntityContext tgtCtx, ScriptRef func, string modulename, Stats stats )
    {
      ScriptRef sref = _GetScriptRef(tgtCtx, func.GUID);
      if (sref != null)
      {
        string filepath = sref.FilePath;
        Log.ASR.DbgAssertFormat("Module {0}: Function {1} does already exist?! {2}", modulename, func.GUID, filepath);
      }

      sref = tgtCtx.CreatePrivateEntity<ScriptRef>();

      sref.GUID = func.GUID;
      stats.NewCmdletNum++;

      sref.DisplayName   = func.DisplayName;
      // The callable name falls back to the fully qualified name when the source has none.
      sref.CallableName  = !string.IsNullOrEmpty(func.CallableName) ? func.CallableName : func.FQScriptName;
      sref.FQScriptName  = func.FQScriptName;
      sref.Category    = func.Category;
      sref.Type        = ScriptType.PS1;
      
      sref.Comment     = func.Comment;
      if (ProxyHelper.ConnectProxy<ScriptProxy>(tgtCtx, sref, sref.FQScriptName, sref.GUID, ScriptRef.SchemaProperties.MyScriptProxy, true))
      {
        stats.NewProxyNum++;
      }
      // Publish runs after the proxy is connected but before file path, version, output types and
      // parameter sets are copied.
      sref.Publish();

      sref.FilePath            = func.FilePath;
      sref.ScriptVersion       = func.ScriptVersion;
      sref.LIST_OutputTypes    = func.LIST_OutputTypes;
      sref.LIST_ParameterSets  = func.LIST_ParameterSets;
      sref.DefaultParamSet     = func.DefaultParamSet;

      return sref;
    }

    /// <summary>
    /// Creates a new parameter under the given script from a raw parameter entity, keeping its
    /// GUID. It is counted before anything else, then filled, typed and flagged secure when
    /// SecureString, and published after its proxy is connected.
    /// </summary>
    internal static ScriptParameter FromRawParam ( EntityContext tgtCtx, ScriptRef script, ScriptParameter rawSource, Stats stats )
    {
      var para      = tgtCtx.CreatePrivateEntity<ScriptParameter>();
      stats.NewCParamNum++;

      para.SetMyScriptSpec(script);
      para.GUID = rawSource.GUID; 

      _FillParam(para, rawSource);

      SetParamType(para);

      if (para.ParamType == ParamType.SecureString)
      {
        para.AddASRDisplayFlag(ASRDisplayAttributes.Secure);
      }

      if (ProxyHelper.ConnectProxy<ParamProxy>(tgtCtx, para, para.DisplayName, para.GUID, ScriptParameter.SchemaProperties.MyParamProxy))
      {
        stats.NewProxyNum++;
      }
      para.Publish();
      return para;
    }

    /// <summary>
    /// Creates and publishes a raw ScriptRef for one function of a module, plus one raw parameter
    /// per parsed parameter. Names take the form module\function: module "Foo" and function "Get-X"
    /// give "Foo\Get-X". No proxy is connected here, and nothing looks for an existing entity.
    /// </summary>
    public static ScriptRef CreateRawModuleFunction ( EntityContext tgtCtx, Stats stats, string modulename, ParseResult result )
    {
      ScriptRef sref = tgtCtx.CreatePrivateEntity<ScriptRef>();

      sref.GUID = ScriptFolder.CombineToGUID(modulename, result.Name);
      sref.DisplayName   = result.Name;
      sref.CallableName  = string.Join("\\", modulename, result.Name);
      sref.FQScriptName  = string.Join("\\", modulename, result.Name);
      sref.Category    = modulename;
      sref.Type        = ScriptType.PS1;
      // Publish runs right after the identity fields are set, before file, version, output types,
      // parameter sets and descriptions are filled.
      sref.Publish();
      stats.NewCmdletNum++;

      sref.FilePath            = result.FilePath;
      sref.ScriptVersion       = result.Version;
      ModelHelper.SetStrCollProp(sref, ScriptRef.SchemaProperties.LIST_OutputTypes, result.OutputTypes, ",");
      sref.CompileToParameterSetString(ScriptRef.SchemaProperties.LIST_ParameterSets, result.ParameterSets, "\n");
      if (!string.IsNullOrEmpty(result.DefaultParameterSet))
      {
        sref.DefaultParamSet = result.DefaultParameterSet;
      }

      // Tags and error text start empty on each raw record.
      sref.IDLIST_Tags     = "";
      sref.RT_ErrorMsg   = "";

      SetDescriptionFields(sref, result);

      // Each parsed parameter adds one to the parameter count, matching the one entity created per
      // parameter.
      foreach (AnalyzedParameter item in result.Parameters.Values)
      {
        CreateRawModuleParameter(tgtCtx, sref, item);
        stats.NewCParamNum++;
      }

      return sref;
    }

    /// <summary>
    /// Builds a raw, published parameter from parser output. A leading "$" is stripped from the
    /// name and put back for display, so "$Path" gives Name "Path" and DisplayName "$Path". The
    /// GUID is combined from the script GUID and the stripped name. Unlike FillParam, it does not
    /// map the type or connect a proxy.
    /// </summary>
    internal static ScriptParameter CreateRawModuleParameter ( EntityContext tgtCtx, ScriptRef script, AnalyzedParameter item )
    {
      string paraName = item.ParameterName;
      if (paraName.StartsWith("$", StringComparison.Ordinal))
      {
        paraName = paraName.Substring(1);
      }

      string paraGUID = ScriptFolder.CombineParamGUID(script.GUID, paraName);

      ScriptParameter para = tgtCtx.CreatePrivateEntity<ScriptParameter>();
      para.SetMyScriptSpec(script);
      para.GUID = paraGUID;

      _FillParam(para, paraName, "$" + paraName, item);

      para.Publish();
      return para;
    }
  }
}
