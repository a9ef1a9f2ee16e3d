/*
 * Tests for the utility layer: log4net-backed logging, joining exception messages, INI parsing and
 * round-tripping, command-line parsing, periodic workers and triggers, the JSON helper, format
 * tags, string and list helpers, and the slot cache. Most tests build their own objects and only
 * read results back. The logging test is different: it sets the process-wide Log factory, so it
 * must clear that in its finally block before deleting the log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Log4net;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Xunit;

namespace VSR.Tests
{
  public class BaseTests
  {
    [Fact]
    public void LogWritesThroughLog4netAtTheLevelSet()
    {
      // A Guid in "N" form (32 hex digits, no dashes) gives every run its own log file, so
      // parallel or repeated runs never share one.
      string logfile = Path.Combine(Path.GetTempPath(), "vsr-log-" + Guid.NewGuid().ToString("N") + ".log");
      try
      {
        Log.InitializeLogging(new LoggerFactory(logfile, 2, false, true));
        // The level is set after the factory is installed. Info on the next line is therefore
        // filtered, while Warn and Error pass, and IsInfoEnabled below has to reflect the same
        // WARN level.
        Log.SetLogLevel(Log.Level.WARN);
        Log.ASR.Info("hidden info line");
        Log.ASR.WarnFormat("shown warning {0}", 42);
        // The exception carries an inner one, but the assertions only look for the message text
        // "failed".
        Log.Util.Error(new InvalidOperationException("outer", new Exception("inner")), "failed");
        // The file is read straight after logging, so the assertions need the lines to be in the
        // file already.
        string text = File.ReadAllText(logfile);
        Assert.Contains("shown warning 42", text);
        Assert.Contains("failed", text);
        Assert.DoesNotContain("hidden info line", text);
        Assert.False(Log.ASR.IsInfoEnabled);
      }
      finally
      {
        // Passing null detaches the process-wide logging set up above. This happens before Delete,
        // so other tests don't keep writing into this file.
        Log.InitializeLogging(null);
        File.Delete(logfile);
      }
    }

    [Fact]
    public void ExceptionStringsJoinInnerMessages()
    {
      var ex = new InvalidOperationException("outer", new Exception("inner"));
      // The expected form is the context, a colon, the outer message, " - " and the inner message.
      Assert.Equal("ctx: outer - inner", ex.GetInnerExceptionsString("ctx"));
      // For an AggregateException, the messages of its inner exceptions are joined with "; ".
      Assert.Equal("a; b", Log.GetInnerExceptionsString(new AggregateException(new Exception("a"), new Exception("b"))));
    }

    [Fact]
    public void IniFileGivesTypedValuesAndDefaults()
    {
      var ini = INIFile.CreateFromString("[General]\nPort = 8091 # comment\nDebug=1\nList = a, b ,c\nSince=2020-01-02T03:04:05Z\nBroken=abc\n");
      // Section and key lookups ignore case, and the trailing "# comment" is cut from the value,
      // leaving 8091.
      Assert.Equal(8091, ini.GetLong("general", "port", 0));
      Assert.True(ini.GetBool("General", "Debug", false));
      Assert.Equal(new[] { "a", "b", "c" }, ini.GetStringCollection("General", "List"));
      Assert.Equal(2020, ini.GetDateTime("General", "Since", DateTime.MinValue).Year);
      // A missing key returns its default of 7. A present but unparseable value ("abc") yields 0
      // rather than the default of 5.
      Assert.Equal(7, ini.GetLong("General", "Missing", 7));
      Assert.Equal(0, ini.GetLong("General", "Broken", 5));
      // A key that exists only in another section is not found, so the default comes back.
      Assert.Equal("x", ini.GetString("Other", "Port", "x"));

      // Writing a collection turns a comma inside an item into a dot and trims spaces. "m1,x"
      // becomes "m1.x" and " m2 " becomes "m2", so the list can be split again after the round
      // trip below.
      ini.SetStringCollection("General", "Mods", new[] { "m1,x", " m2 " });
      ini.SetTimeSpan("General", "Wait", TimeSpan.FromMinutes(90));
      // Serializing and reparsing checks that the written collection and the 90-minute TimeSpan
      // read back unchanged.
      var copy = INIFile.CreateFromString(ini.SerializeContents());
      Assert.Equal(new[] { "m1.x", "m2" }, copy.GetStringCollection("General", "Mods"));
      Assert.Equal(TimeSpan.FromMinutes(90), copy.GetTimeSpan("General", "Wait", TimeSpan.Zero));
    }

    [Fact]
    public void CommandLineReadsDefinedMissingAndUnknownParameters()
    {
      var cl = new CommandLine();
      cl.DefineStringParameter("-File", "file", "default.xml");
      cl.DefineIntParameter("-Count", "count");
      cl.DefineBoolParameter("-WhatIf", "dry run", false);
      cl.DefineEnumParameter("-Mode", "mode", new[] { "A", "B" }, "A");
      // "IMPORT" and "extra" match no defined name and are not taken as a value, so Values()
      // collects them. "-WhatIf" takes no value. "C" is not among the allowed modes, so "-Mode"
      // falls back to "A". "-File" is absent and keeps its default.
      cl.Load(new[] { "IMPORT", "-Count", "3", "-WhatIf", "-Mode", "C", "extra" });

      Assert.Equal(3, cl.GetIntParameter("-Count"));
      Assert.True(cl.GetBoolParameter("-WhatIf"));
      Assert.Equal("default.xml", cl.GetStringParameter("-File"));
      Assert.Equal("A", cl.GetEnumParameter("-Mode"));
      Assert.Equal(new[] { "IMPORT", "extra" }, cl.Values());
      // Reading a parameter as the wrong type throws ArgumentException; reading a name that was
      // never defined throws KeyNotFoundException.
      Assert.Throws<ArgumentException>(() => cl.GetStringParameter("-Count"));
      Assert.Throws<KeyNotFoundException>(() => cl.GetStringParameter("-Unknown"));

      var empty = new CommandLine();
      empty.DefineIntParameter("-Count", "count");
      empty.Load(new string[0]);
      // An int parameter with no default that is missing from the arguments throws on read instead
      // of returning 0.
      Assert.Throws<ArgumentException>(() => empty.GetIntParameter("-Count"));
    }

    [Fact]
    public void WorkerFactoryRunsPeriodicTaskUntilStopped()
    {
      int runs = 0;
      using (var factory = new WorkerFactory())
      {
        // The callback runs on a worker thread, hence Interlocked. After three runs the task is
        // stopped and must complete. The 50 ms pause then shows that no further run happens after
        // Stop.
        var task = factory.StartNewPeriodic((t, o) => Interlocked.Increment(ref runs), "test", 10);
        Assert.True(SpinWait.SpinUntil(() => runs >= 3, 5000));
        task.Stop();
        Assert.True(SpinWait.SpinUntil(() => task.TaskHandle.IsCompleted, 5000));
        int stopped = runs;
        Thread.Sleep(50);
        Assert.Equal(stopped, runs);
      }
    }

    [Fact]
    public void WorkerTriggerExecutesOnlyWhenChecked()
    {
      int checks = 0, executed = 0;
      using (var factory = new WorkerFactory())
      {
        // The check returns true on every second call, so execution happens once per two checks.
        // Checks 1 to 6 fire at 2, 4 and 6, giving three executions.
        var trigger = new WorkerTrigger("trigger", c => Interlocked.Increment(ref checks) % 2 == 0, c => Interlocked.Increment(ref executed)).Start(factory, 0);
        Assert.True(SpinWait.SpinUntil(() => checks >= 6, 5000));
        trigger.Stop();
      }
      // More checks can happen between the spin and Stop, so only a range is asserted: at least
      // two executions, and fewer than the checks.
      Assert.InRange(executed, 2, checks);
      Assert.True(executed < checks);
    }

    [Fact]
    public void JsonHelperParsesArraysAndReportsErrors()
    {
      // The input mixes an escaped quote, a number and a boolean. Values come back as text: "a\"b"
      // unescaped, "12" and "true".
      var parsed = JsonHelper.ParseJSON("[ {\"name\": \"a\\\"b\", \"n\": 12 },\n {\"x\":true} ]");
      Assert.Equal(JsonHelper.ParsedJSON.State.Done, parsed.ParseStatus);
      Assert.Equal(2, parsed.Results.Count);
      Assert.Equal("a\"b", parsed.Results[0]["name"]);
      Assert.Equal("12", parsed.Results[0]["n"]);
      Assert.Equal("true", parsed.Results[1]["x"]);

      var broken = JsonHelper.ParseJSON("{\"a\":1");
      Assert.NotEmpty(broken.Error);
      var trailing = JsonHelper.ParseJSON("{\"a\":1} x");
      // A complete value followed by extra text is reported as an error, not silently accepted.
      Assert.Contains("unexpected characters left", trailing.Error);
    }

    [Fact]
    public void CustomFormatCombinerKeepsUndefinedTagsAsText()
    {
      // Only bracketed names without spaces become tags; "[not a tag]" stays literal text.
      var f = CustomFormatCombiner.ParseFormatString("Job [Name] on [Target] [not a tag] done");
      Assert.Equal(new[] { "Name", "Target" }, f.Tags);
      Assert.Equal("Job A on B [not a tag] done", f.Combine(new[] { "A", "B" }));
      // Combine with no values leaves each tag empty, which produces the double spaces.
      Assert.Equal("Job  on  [not a tag] done", f.Combine());
      // A format string with no brackets yields the whole text as its single tag.
      Assert.Equal(new[] { "Single" }, CustomFormatCombiner.ParseFormatString("Single").Tags);
    }

    [Fact]
    public void StrHelperPrefixAndListHelpers()
    {
      // The prefix and value are joined with the separator. GetPrefix and RemovePrefix split that
      // result again, and text without the separator has an empty prefix.
      string key = "secret".SetPrefix("CREDSTOREV", ':');
      Assert.Equal("CREDSTOREV:secret", key);
      Assert.Equal("CREDSTOREV", key.GetPrefix(':'));
      Assert.Equal("secret", key.RemovePrefix(':'));
      Assert.Equal("", "plain".GetPrefix(':'));
      // CheckPrefix splits only at the first separator, so "display|x" stays whole.
      Assert.Equal(new[] { "v", "display|x" }, "v|display|x".CheckPrefix('|'));

      var names = new List<string> { "Mod1" };
      // With false, "mod1" counts as a duplicate of "Mod1" and is not added. With true it is
      // added, so RemoveAllContained("MOD1", false) removes both entries and returns 2.
      Assert.False(names.AddIfNew("mod1", false));
      Assert.True(names.AddIfNew("mod1", true));
      Assert.Equal(2, names.RemoveAllContained("MOD1", false));
      // Empty items are dropped before joining.
      Assert.Equal("a, c", StrHelper.AsLogList(", ", "a", "", "c"));
      Assert.Equal("a,b...", new[] { "a", "b", "c", "d" }.TruncateListToShortString(6, ",", "...", 3));
      // The user comes first, then the domain.
      Assert.Equal(new[] { "user", "DOM" }, StrHelper.GetWinUserDomain("DOM\\user"));
      Assert.Equal("user@dom.example", StrHelper.GetWinUPN("user", "dom.example"));
      // Each word of "mail rep" is found as part of the text ignoring case, so it matches. With
      // the last argument true, the same pattern does not match.
      Assert.True(StrHelper.MatchesMultiPattern("Get Mailbox Report", "mail rep", false));
      Assert.False(StrHelper.MatchesMultiPattern("Get Mailbox Report", "mail rep", true));
    }

    [Fact]
    public void QueuesKeepOrderAndKeys()
    {
      // A cache with a one-minute lifetime returns stored elements and lists its keys in insertion
      // order. With a zero lifetime nothing is kept, so Get returns null.
      var cache = new SlotCache<string>(TimeSpan.FromMinutes(1), "test");
      cache.SetSlotElement("k1", "v1");
      cache.SetSlotElement("k2", "v2");
      Assert.Equal("v1", cache.GetSlotElement("k1").Instance);
      Assert.Equal(new[] { "k1", "k2" }, cache.Keys);
      var disabled = new SlotCache<string>(TimeSpan.Zero, "off");
      disabled.SetSlotElement("k", "v");
      Assert.Null(disabled.GetSlotElement("k"));
    }
  }
}
