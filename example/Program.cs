using System;
using UnityEngine;
using GalvoRix.Log;

/// <summary>
/// The game's side of GLog: what it would send to its server, and its lifecycle lines.
/// </summary>
public class GameLogCallBack : IGameLogCallBack
{
    public void OnAwake()
    {
        Console.WriteLine("game: OnAwake");
    }

    public void OnInit()
    {
        Console.WriteLine("game: OnInit");
    }

    public void OnDestroy()
    {
        Console.WriteLine("game: OnDestroy");
    }

    public void OnCallLogToServer(GLogType type, string msg, bool isConsoleShow)
    {
        Console.WriteLine("game -> server: " + type + " (shown on console: " + isConsoleShow + ") " + msg);
    }
}

public static class Program
{
    public static void Main()
    {
        GLog.Awake(new GameLogCallBack());
        GLog.Init("Info|Warning|Error|Assert|Exception|UnityException|Debug",
            "Info|Warning|Error|Assert|Exception|Debug",
            "Warning|Error|Assert|Exception|UnityException");

        GLog.Log("level loaded in ", LogColor.Green, 42, "ms");
        GLog.Info("player joined: ", "Ada");
        GLog.Warning("low memory");
        GLog.Error("save failed");
        GLog.Assert("score is negative");
        GLog.Exception("network timeout");
        try
        {
            throw new InvalidOperationException("missing prefab");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Two seconds of frames at 30 fps, with GLog ticked once a frame; the first tick writes
        // the entries above, the entry of frame 15 is written once OutFileWaitTime has passed.
        for (int frame = 0; frame < 60; frame++)
        {
            if (frame == 15)
            {
                GLog.Info("checkpoint reached");
            }
            Time.deltaTime = 1f / 30;
            GLog.Tick();
        }
        GLog.Destroy();
    }
}
