/*
 * Game code calls these static methods to log, and each level method hands off to the single
 * LogAgent instance, which formats the text and routes it. Awake must run first: it hooks Unity's
 * log event and registers the host callback that receives server-bound messages. Init then turns
 * three '|'-separated lists of GLogType names into per-type output bit masks. Tick should run
 * every frame so buffered file lines get written, and Destroy notifies the host and closes the
 * file.
 */
using System;
using UnityEngine;
using GalvoRix.Log;


/// <summary>
/// Each member's integer value indexes GLog.ColorStrs, so the first ten members must stay in the
/// same order as that array.
/// </summary>
public enum LogColor
{
    White = 0,//白用来输出普通信息[EX表示体验项目相关]					
    Red,//红用来表示严重错误的信息[通常为分析相关的错误]					
    Green,//绿用来标记输出信息，以免被察觉					
    Blue,//蓝用来抓家族迷踪错误信息[通常是BI相关的参数]					
    LightBlue,//淡蓝用来输出已经实现或者未来的功能预测			
    Yellow,//黄用来输出错误或者需要提示的信息					
    Brown,//褐			
    LightRed,//一般性错误粉色			
    Purple,//紫			
    BrightPurple,//亮紫			
    Max,
}

/// <summary>
/// The host supplies these hooks: OnAwake runs inside GLog.Awake, OnInit at the end of GLog.Init,
/// OnDestroy in GLog.Destroy, and OnCallLogToServer receives each message whose type carries the
/// ToServer bit.
/// </summary>
public interface IGameLogCallBack
{
    void OnAwake();

    void OnInit();

    void OnDestroy();

    void OnCallLogToServer(GLogType type, string msg, bool isConsoleShow);
}

public class GLog
{
    private static System.Type GLogTypeT = typeof(GLogType);
    public static string[] ColorStrs = new string[]{
        "<color=#FFFFFF>", //white
		"<color=#FF0000>", //red 
		"<color=#00FF00>", // green
		"<color=#0000FF>", // blue 
		"<color=#00EEEE>", // lightblue
		"<color=#FFFF00>", // yellow 
		"<color=#A0522D>", // brown
		"<color=#FF6A6A>", // lightred
		"<color=#8E388E>", // purple 
		"<color=#9400D3>" // bright purple 
    };

    public static IGameLogCallBack GameLogCB { get; private set; }

    /// <summary>
    /// When false, LogAgent.log returns at once, so no type reaches the console, the file or the
    /// server.
    /// </summary>
    public static bool print = true;//控制全局是否输出

    /// <summary>
    /// 普通输出文本 
    /// </summary>
    /// <param name="msg"> 通用文本</param>
    /// <param name="color"> 通用颜色  </param>
    public static void Log(string msg, LogColor color = LogColor.White, params object[] objs)
    {
        LogAgent.Debug(msg, color, objs);
    }
    /// <summary>
    /// 输出相关信息
    /// </summary>
    public static void Info(string msg, params object[] objs)
    {
        LogAgent.Info(msg, objs);
    }
    /// <summary>
    /// 警告相关输出
    /// </summary>
    public static void Warning(string msg, LogColor color = LogColor.Yellow, params object[] objs)
    {
        LogAgent.Warning(msg, color, objs);
    }
    /// <summary>
    /// 错误相关输出
    /// </summary>
    public static void Error(string msg, LogColor color = LogColor.Red, params object[] objs)
    {
        LogAgent.Error(msg, color, objs);
    }
    /// <summary>
    /// 断言相关
    /// </summary>
    public static void Assert(string msg, params object[] objs)
    {
        LogAgent.Assert(msg, objs);
    }

    public static void Exception(string msg, LogColor color = LogColor.LightRed, params object[] objs)
    {
        LogAgent.Exception(msg, color, objs);
    }

    /// <summary>
    /// Unity 引擎本身内部触发的异常 会进行相关处理
    /// </summary>
    public static void UnityException(string msg, params object[] objs)
    {
        LogAgent.UnityException(msg, objs);
    }


    public static void Awake(IGameLogCallBack gameLogCB)
    {
        // With a null callback nothing is hooked, and later Init and Destroy calls skip the host
        // notifications.
        if (gameLogCB == null)
        {
            Debug.LogError("GLog Awake 时候 IGameLogCallBack 初始化为 null");
            return;
        }
        Application.logMessageReceived += OnUnityLog;
        GameLogCB = gameLogCB;
        GameLogCB.OnAwake();
        LogAgent.ToServerCallBack = GameLogCB.OnCallLogToServer;
    }



    static void OnUnityLog(string message, string stacktrace, LogType type)
    {
        // Only exceptions are forwarded here. Unity's ordinary logs, warnings and errors,
        // including GLog's own console output, are ignored.
        if (type == LogType.Exception)
        {
            UnityException("message: " + message + "\nstacktrace: " + stacktrace);
        }
    }

    public static void Tick()
    {
        // Errors thrown while flushing are swallowed, so a logging failure cannot break the
        // caller's frame.
        try
        {
            LogAgent.OnTick();
        }
        catch
        {
            // ignored
        }
    }

    public static void Destroy()
    {
        if (GameLogCB != null)
        {
            GameLogCB.OnDestroy();
        }
        GameLogCB = null;
        LogAgent.Close();
    }

    public static void Init(string gameLogFile, string gameLogConsole, string gameLogToServer)
    {
        // Every mask starts cleared, so a type named in none of the three lists gets no output at
        // all. This replaces the defaults set in LogAgent's constructor.
        uint[] logAttr = new uint[(int)GLogType.Count];
        for (int i = 0, imax = logAttr.Length; i < imax; i++)
        {
            logAttr[i] = (uint)LogOutput.None;
        }
        bool isFileRight =  AddToLogAttr(LogOutput.File, logAttr, gameLogFile);
        // UnityException never gets the Console bit through Init, even if the console list names
        // it.
        bool isConsoleRight =  AddToLogAttr(LogOutput.Console, logAttr,  gameLogConsole, GLogType.UnityException.ToString());
        bool isToServerRight =  AddToLogAttr(LogOutput.ToServer, logAttr,  gameLogToServer);
        LogAgent.Init(logAttr, isFileRight, isConsoleRight, isToServerRight);
        if (GameLogCB != null)
        {
            GameLogCB.OnInit();
        }
    }

    #region readerDatasFromTbfile
    /// <summary>
    /// Example: 'Info|Error' with File ORs bit 2 into list[1] and list[3] and returns true. The
    /// string '-1' turns the channel off and returns false. Empty pieces, the ignored name, None
    /// and Count are all skipped. A name that Enum.Parse rejects is reported and skipped; that
    /// parse is case-sensitive and also accepts numbers. The method returns true only if at least
    /// one type was marked.
    /// </summary>
    private static bool AddToLogAttr(LogOutput logOutput, uint[] list, string str,string ignoreObjs="")
    {
        if (!string.IsNullOrEmpty(str) && str== "-1" )
        {
            return false;
        }
        bool isTrue = false;
        string[] logTypeArray = str.Split('|');
        for (int i = 0, imax = logTypeArray.Length; i < imax; i++)
        {
            if (!string.IsNullOrEmpty(logTypeArray[i]))
            {
                if (ignoreObjs == logTypeArray[i])
                {
                    continue;
                }
                try
                {
                    GLogType logType = (GLogType)Enum.Parse(GLogTypeT, logTypeArray[i]);
                    switch (logType)
                    {
                        case GLogType.None:
                        case GLogType.Count:
                            break;
                        default:
                            isTrue = true;
                            list[(int)logType] |= (uint)logOutput;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("LogType 转换类型失败请进行检查：" + logTypeArray[i] + "  " + ex.ToString());
                }
            }
        }
        return isTrue;
    }
    #endregion
}
