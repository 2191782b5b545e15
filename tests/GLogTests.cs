using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GalvoRix.Log;
using UnityEngine;
using Xunit;

// LogAgent is a process-wide singleton and GLog is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GLogTests : IDisposable
{
    /// <summary>
    /// Keeps the lifecycle calls in the order they arrive, and every server entry with its console
    /// flag, so tests can compare both afterwards.
    /// </summary>
    private class Recorder : IGameLogCallBack
    {
        public List<string> Calls = new List<string>();
        public List<(GLogType type, string msg, bool isConsoleShow)> Server = new List<(GLogType, string, bool)>();
        public void OnAwake() { Calls.Add("Awake"); }
        public void OnInit() { Calls.Add("Init"); }
        public void OnDestroy() { Calls.Add("Destroy"); }
        public void OnCallLogToServer(GLogType type, string msg, bool isConsoleShow) { Server.Add((type, msg, isConsoleShow)); }
    }

    /// <summary>
    /// The folder is shared by every test and never cleared here, so file checks look for text
    /// rather than exact contents.
    /// </summary>
    private static readonly string LogDir = Path.Combine(Application.persistentDataPath, "log");
    private readonly List<(LogType type, string msg)> console = new List<(LogType, string)>();
    private readonly Recorder game = new Recorder();
    /// <summary>
    /// A new GUID without dashes per test instance, so text from another test's file never matches
    /// this test's checks.
    /// </summary>
    private readonly string mark = Guid.NewGuid().ToString("N");

    public GLogTests()
    {
        FreshAgent();
        // This must come after FreshAgent, which sets the event to null through reflection;
        // subscribing first would lose the handler at once.
        Application.logMessageReceived += OnConsole;
    }

    public void Dispose()
    {
        FreshAgent();
    }

    private void OnConsole(string message, string stackTrace, LogType type)
    {
        console.Add((type, message));
    }

    /// <summary>
    /// Closes the current agent and lets the next call build a new one, as a new game run would.
    /// </summary>
    private static void FreshAgent()
    {
        // Destroy runs first so the old agent can finish its outputs before the static fields are
        // cleared.
        GLog.Destroy();
        GLog.print = true;
        LogAgent.ToServerCallBack = null;
        // With a zero deltaTime, Tick adds no time, so no wait elapses unless a test sets a value.
        Time.deltaTime = 0;
        typeof(LogAgent).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(LogAgent).GetField("outLogFileTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
        // Destroy leaves the engine log hook attached; a new run starts with none.
        typeof(Application).GetField("logMessageReceived", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    private static string LogFiles()
    {
        // Only used with Contains and Matches, so the order in which files are joined does not
        // matter.
        return string.Concat(Directory.GetFiles(LogDir).Select(File.ReadAllText));
    }

    private bool OnConsoleShown(string text)
    {
        // Exception lines are skipped because the engine's own LogException report also carries
        // the mark, and only GLog's lines should count.
        return console.Any(c => c.type != LogType.Exception && c.msg.Contains(text));
    }

    [Fact]
    public void EntriesReachTheConsoleInColourWithTheirLogType()
    {
        // The args are appended to the text, giving "hello42", which is coloured #00FF00 and
        // labelled Debug.
        GLog.Log("hello", LogColor.Green, 4, 2);
        GLog.Info("info");
        GLog.Warning("warn");
        GLog.Error("err", LogColor.Blue);
        GLog.Assert("assert");
        GLog.Exception("exc");

        var lines = console.Where(c => c.msg.StartsWith("<color=")).ToList();
        // Only lines that start with a colour tag come from GLog; each of the six calls is
        // expected to add exactly one.
        Assert.Equal(6, lines.Count);
        Assert.Equal(LogType.Log, lines[0].type);
        Assert.Matches(@"^<color=#00FF00>\d\d:\d\d:\d\d  \[Debug  \]hello42</color>$", lines[0].msg);
        Assert.Equal((LogType.Log, true), (lines[1].type, lines[1].msg.EndsWith("[Info  ]info</color>")));
        Assert.Equal((LogType.Warning, true), (lines[2].type, lines[2].msg.StartsWith("<color=#FFFF00>")));
        Assert.Equal((LogType.Error, true), (lines[3].type, lines[3].msg.StartsWith("<color=#0000FF>")));
        // Assert entries are reported with the engine's Error log type.
        Assert.Equal(LogType.Error, lines[4].type);
        Assert.Equal((LogType.Error, true), (lines[5].type, lines[5].msg.StartsWith("<color=#FF6A6A>")));
    }

    [Fact]
    public void TickAndDestroyWriteEntriesToTheLogFile()
    {
        GLog.Info("first" + mark);
        GLog.Tick();
        // The first Tick writes at once, under an "out log time" banner that holds the time of
        // writing.
        Assert.Matches(@"=+out log time=+\d\d:\d\d:\d\d=+\r?\n\d\d:\d\d:\d\d  \[Info  \]first" + mark, LogFiles());
        Assert.Matches(@"^Game_\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.log$", Path.GetFileName(Directory.GetFiles(LogDir).Last()));

        GLog.Warning("last" + mark);
        GLog.Destroy();
        Assert.Contains("[Warning  ]last" + mark, LogFiles());
    }

    [Fact]
    public void TickWritesAtOnceThenAfterOutFileWaitTime()
    {
        GLog.Info("a" + mark);
        GLog.Tick();
        Assert.Contains("a" + mark, LogFiles());

        GLog.Info("b" + mark);
        // Each tick adds half of OutFileWaitTime, so one tick is too little, while three more
        // ticks bring the total to twice the wait and the entry is written.
        Time.deltaTime = LogAgent.OutFileWaitTime / 2;
        GLog.Tick();
        Assert.DoesNotContain("b" + mark, LogFiles());
        for (int i = 0; i < 3; i++)
        {
            GLog.Tick();
        }
        Assert.Contains("b" + mark, LogFiles());
    }

    [Fact]
    public void LogFolderIsEmptiedWhenItHoldsMaxLogFileLenFiles()
    {
        // Reading MaxLogFileLen goes through Instance; FreshAgent then drops that agent so the
        // next GLog call builds a new one.
        int max = LogAgent.Instance.MaxLogFileLen;
        FreshAgent();
        // Tops the folder up to max files, counting whatever earlier tests left there; the next
        // agent is expected to clear them all and keep only its own file.
        for (int i = Directory.GetFiles(LogDir).Length; i < max; i++)
        {
            File.WriteAllText(Path.Combine(LogDir, "old" + i + ".log"), "");
        }
        GLog.Info(mark);
        Assert.Single(Directory.GetFiles(LogDir));
    }

    [Fact]
    public void CallbacksFollowTheLifecycleAndServerEntriesCarryTheConsoleFlag()
    {
        GLog.Awake(game);
        // The lists are file, console, server: Info is shown and sent, Error is only sent, and
        // Warning goes nowhere, so exactly two entries reach the server.
        GLog.Init("Info", "Info", "Info|Error");
        GLog.Info("shown" + mark);
        GLog.Error("hidden" + mark);
        GLog.Warning("local" + mark);
        GLog.Destroy();

        Assert.Equal(new[] { "Awake", "Init", "Destroy" }, game.Calls);
        Assert.Equal(2, game.Server.Count);
        Assert.Equal((GLogType.Info, true), (game.Server[0].type, game.Server[0].isConsoleShow));
        Assert.EndsWith("[Info  ]shown" + mark, game.Server[0].msg);
        Assert.Equal((GLogType.Error, false), (game.Server[1].type, game.Server[1].isConsoleShow));
    }

    [Fact]
    public void AwakeWithNullReportsAnErrorAndWiresNothing()
    {
        GLog.Awake(null);
        // With no callback, no engine hook is attached, so this exception must not reach the log
        // file.
        Debug.LogException(new InvalidOperationException(mark));
        GLog.Tick();

        Assert.Contains(console, c => c.type == LogType.Error && c.msg.Contains("IGameLogCallBack"));
        Assert.DoesNotContain(mark, LogFiles());
    }

    [Fact]
    public void EngineExceptionBecomesUnityExceptionInFileAndServerNotOnConsole()
    {
        GLog.Awake(game);
        // Without Init, the defaults already send engine exceptions to both the file and the
        // server.
        Debug.LogException(new InvalidOperationException(mark));
        GLog.Tick();

        Assert.Contains(game.Server, s => s.type == GLogType.UnityException && s.msg.Contains("InvalidOperationException: " + mark) && !s.isConsoleShow);
        Assert.Contains("[UnityException  ]message: InvalidOperationException: " + mark, LogFiles());
        Assert.False(OnConsoleShown(mark));
    }

    [Fact]
    public void InitNeverGivesUnityExceptionTheConsole()
    {
        GLog.Awake(game);
        // Naming UnityException in the console list still does not show it; "-1" turns file output
        // off.
        GLog.Init("-1", "UnityException|Info", "UnityException");
        Debug.LogException(new InvalidOperationException(mark));

        Assert.Contains(game.Server, s => s.type == GLogType.UnityException && !s.isConsoleShow);
        Assert.False(OnConsoleShown(mark));
    }

    [Fact]
    public void InitListsChooseTheOutputsOfEachType()
    {
        LogAgent.ToServerCallBack = game.OnCallLogToServer;
        GLog.Init("Warning", "Info", "Error");
        GLog.Info("i" + mark);
        GLog.Warning("w" + mark);
        GLog.Error("e" + mark);
        GLog.Destroy();

        Assert.True(OnConsoleShown("i" + mark));
        Assert.False(OnConsoleShown("w" + mark) || OnConsoleShown("e" + mark));
        string file = LogFiles();
        Assert.Contains("w" + mark, file);
        Assert.DoesNotContain("i" + mark, file);
        Assert.DoesNotContain("e" + mark, file);
        Assert.Equal(GLogType.Error, Assert.Single(game.Server).type);
    }

    [Fact]
    public void InitTurnsOutputsOffAndSkipsUnknownNames()
    {
        LogAgent.ToServerCallBack = game.OnCallLogToServer;
        // "Nope" is an unknown name, so it is reported as an error while Info still reaches the
        // console; "|None" leaves the server with no type.
        GLog.Init("-1", "Nope|Info", "|None");
        GLog.Info(mark);
        GLog.Destroy();

        Assert.Contains(console, c => c.type == LogType.Error && c.msg.Contains("Nope"));
        Assert.True(OnConsoleShown(mark));
        Assert.DoesNotContain(mark, LogFiles());
        Assert.Empty(game.Server);

        // An empty console list turns console output off for every type.
        GLog.Init("Info", "", "Info");
        GLog.Info("again" + mark);
        Assert.False(OnConsoleShown("again" + mark));
    }

    [Fact]
    public void PrintFalseSilencesEveryOutput()
    {
        LogAgent.ToServerCallBack = game.OnCallLogToServer;
        GLog.print = false;
        GLog.Error(mark);
        GLog.Destroy();

        Assert.False(OnConsoleShown(mark));
        Assert.DoesNotContain(mark, LogFiles());
        Assert.Empty(game.Server);
    }

    [Fact]
    public void EntryWithNoTextAndNoArgsIsDropped()
    {
        LogAgent.ToServerCallBack = game.OnCallLogToServer;
        // Empty text with no args is dropped; the second call keeps its entry because it has an
        // arg.
        GLog.Error("");
        GLog.Error("", LogColor.Red, mark);

        Assert.Equal(GLogType.Error, Assert.Single(game.Server).type);
        Assert.Single(console, c => c.msg.Contains("[Error  ]"));
    }
}
