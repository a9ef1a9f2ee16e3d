/*
 * Exercises ScriptMgr on a fresh library folder per test. Reloading turns the .ps1 files into
 * PSScript entities with parameters, functions, folder tags and parse errors. Reloading again
 * applies changed and deleted files to the same entities. CreateDevScript writes uploads into the
 * library, and MatchScriptProxies reports actions whose script disappeared.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.Backend;
using Com.JalteRix.VSR.BE.Backend.ScriptLibrary;
using Xunit;

namespace VSR.Tests
{
  public class ScriptLibraryTests
  {
    /// <summary>
    /// The #ASR line gives Name its description, and the SYNOPSIS help block becomes the script's
    /// comment.
    /// </summary>
    const string ParamsScript = @"#ASR Parameter: Name Type: String Description: whom to greet

<#
.SYNOPSIS
Greets somebody.
#>
param(
  [string]$Name = 'World',
  [int]$Count,
  [switch]$Loud,
  [PSCredential]$Cred,
  [ValidateSet('red','green')][string]$Color
)
""Hello $Name""
";
    const string FunctionScript = "function Get-One { param([string]$A) 1 }\nfunction Get-Two { param([int]$B) 2 }\n";

    static string NewLibrary()
    {
      string lib = Path.Combine(TestEnv.WindowsRoot, "lib-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(lib, "Greeting"));
      File.WriteAllText(Path.Combine(lib, "Greeting", "Hello.ps1"), ParamsScript);
      // The upper-case extension is still loaded, as the lookup of Functions.PS1 below requires.
      File.WriteAllText(Path.Combine(lib, "Greeting", "Functions.PS1"), FunctionScript);
      // The unclosed parenthesis makes this file fail to parse; it lies at the library root,
      // outside Greeting.
      File.WriteAllText(Path.Combine(lib, "Broken.ps1"), "param([string]$X\n{ 'unclosed'\n");
      return lib;
    }

    [Fact]
    public void ReloadTurnsTheLibraryIntoScriptsWithParametersFunctionsAndTags()
    {
      string lib = NewLibrary();
      var ctx = new EntityContext(TestEnv.Model);
      var tags = new TagHelper(ctx);
      var mgr = new ScriptMgr(lib, tags, null, true);
      // At least the three files written by NewLibrary.
      Assert.True(mgr.ReloadScriptLibrary(ctx) >= 3);

      var scripts = ctx.GetEntities<PSScript>().ToDictionary(s => s.FQScriptName);
      var hello = scripts[@"Greeting\Hello.ps1"];
      Assert.Equal("Greets somebody.", hello.Comment.Trim());
      Assert.Equal(ScriptType.PowerShell, hello.Type);
      // The folder name Greeting becomes a tag whose ID is listed on the script.
      Assert.Contains(tags.GetTagOrNull("Greeting").ID.ToString(), hello.IDLIST_Tags.Split(','));
      var parms = hello.MyScriptParameters.ToDictionary(p => p.Name);
      Assert.Equal(new[] { "Color", "Count", "Cred", "Loud", "Name" }, parms.Keys.OrderBy(k => k));
      Assert.Equal("whom to greet", parms["Name"].Description);
      // The default keeps its quotes, which are trimmed before comparing.
      Assert.Equal("World", parms["Name"].DefaultValue.Trim('\'', '"'));
      Assert.Equal(ParamType.ptNumber, parms["Count"].ParamType);
      Assert.Equal(ParamType.ptSwitch, parms["Loud"].ParamType);
      Assert.Equal(ParamType.ptCredentials, parms["Cred"].ParamType);
      Assert.Contains("green", parms["Color"].ValidateSet);
      // the tag parser made without tags reads the library's #ASR tags
      Assert.Equal("whom to greet", new Com.JalteRix.Util.PowerShell.ScriptParser().AnalyzeScriptString(ParamsScript).Parameters["Name"].Description);

      var funcs = scripts[@"Greeting\Functions.PS1"];
      Assert.Equal(new[] { "Get-One", "Get-Two" }, funcs.GetScriptFunctions().Select(f => f.CallableName).OrderBy(n => n));
      Assert.False(string.IsNullOrEmpty(scripts["Broken.ps1"].RT_ErrorMsg));

      // a changed file gives its new parameters, a deleted one goes with its parameters
      File.WriteAllText(Path.Combine(lib, "Greeting", "Hello.ps1"), "param([string]$Name, [datetime]$When)\n");
      File.Delete(Path.Combine(lib, "Broken.ps1"));
      mgr.ReloadScriptLibrary(ctx);
      // hello is the instance from before the reload, so reloading updates the existing entity in
      // place.
      Assert.Equal(new[] { "Name", "When" }, hello.MyScriptParameters.Select(p => p.Name).OrderBy(n => n));
      Assert.True(parms["Count"].IsZombie());
      Assert.DoesNotContain(ctx.GetEntities<PSScript>(), s => s.FQScriptName == "Broken.ps1");
    }

    [Fact]
    public void CreateDevScriptWritesIntoTheLibraryAndRefusesOutsideOrExisting()
    {
      string lib = NewLibrary();
      var ctx = new EntityContext(TestEnv.Model);
      var mgr = new ScriptMgr(lib, new TagHelper(ctx), null);
      var script = mgr.CreateDevScript(ctx, "New.ps1", Encoding.UTF8.GetBytes("'new'"), "_UPLOAD_", WellKnownIDs.ID_ROLE_ADMIN);
      Assert.Equal(@"_UPLOAD_\New.ps1", script.FQScriptName);
      Assert.Equal("'new'", File.ReadAllText(Path.Combine(lib, "_UPLOAD_", "New.ps1")));
      Assert.Same(script, ctx.GetEntity<PSScript>(script.ID));

      // A folder of "../.." would leave the library and is refused.
      var outside = Assert.ThrowsAny<Exception>(() => mgr.CreateDevScript(ctx, "x.ps1", new byte[0], "../..", 0));
      Assert.Contains("outside the script library", outside.Message);
      // A second upload under the same name and folder is refused.
      var existing = Assert.ThrowsAny<Exception>(() => mgr.CreateDevScript(ctx, "New.ps1", new byte[0], "_UPLOAD_", 0));
      Assert.Contains("does already exist", existing.Message);
    }

    [Fact]
    public void MatchScriptProxiesReportsAProxyWhoseScriptIsGone()
    {
      string lib = NewLibrary();
      var ctx = new EntityContext(TestEnv.Model);
      var mgr = new ScriptMgr(lib, new TagHelper(ctx), null);
      mgr.ReloadScriptLibrary(ctx);
      var action = ctx.CreatePrivateEntity<ActionContext>();
      action.SetMyScriptProxy(ctx.GetEntities<PSScript>().Single(s => s.DisplayName == "Hello.ps1").MyScriptProxy);
      action.Publish();
      // While Hello.ps1 exists, the action's proxy matches its script.
      Assert.Equal(0, mgr.MatchScriptProxies(ctx, true));

      File.Delete(Path.Combine(lib, "Greeting", "Hello.ps1"));
      mgr.ReloadScriptLibrary(ctx);
      // After the file is deleted and the library reloaded, the action's proxy no longer matches.
      Assert.True(mgr.MatchScriptProxies(ctx, false) > 0);
    }
  }
}
