/*
 * A single instance formats each log call and routes it, using a per-type bit mask, to the Unity
 * console, a buffered log file and a server callback. The first access to Instance sets the
 * default masks and opens a file under the persistent data path. Init may later replace those
 * masks and the three channel flags. File lines collect in a shared StringBuilder and are written
 * in one batch by OnTick, once per OutFileWaitTime seconds, or by Close. Level methods that take a
 * color set MyColor only for the length of that one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace GalvoRix.Log
{
    /// <summary>
    /// Each value is a single bit, so one uint in m_logOutput can hold any mix of the three
    /// channels.
    /// </summary>
    public enum LogOutput : uint
    {
        None = 0,
        /// <summary>
        /// 控制台输出
        /// </summary>
        Console = 1 << 0,
        /// <summary>
        /// 文件输出
        /// </summary>
        File = 1 << 1,
        /// <summary>
        /// 发送服务器输出的
        /// </summary>
        ToServer = 1 << 2
    }
    /// <summary>
    /// The values index m_logOutput and _gLogTypeStr, and Count sets the size of both arrays.
    /// </summary>
    public enum GLogType
    {
        None = 0,
        Info,
        Warning,
        Error,
        Assert,
        Exception,
        UnityException,
        Debug,
        Count
    }
    /// <summary>
    /// isConsoleShow tells the receiver whether the same message was also printed to the console.
    /// </summary>
    public delegate void LogToServerCallBack(GLogType t, string s, bool isConsoleShow);
    public sealed class LogAgent
    {
         #region 对外属性
        /// <summary>
        /// OnTick reloads its countdown from this value each time it flushes.
        /// </summary>
        public static float OutFileWaitTime = 1f;//默认为1秒钟输出一次
        /// <summary>
        /// Static buffer of formatted file lines shared by every call; it is emptied each time its
        /// contents are written.
        /// </summary>
        private static StringBuilder outLogContent = new StringBuilder();
        //然后在 Gameapp 的update函数中，不停的检测一个Float变量是否大于0，然后每次检测时候每次减去上次update的时间。等到大于0了，就一次性的将缓冲区的日志写进去。这个时间也可以设置为玩家可选。一般都设置每秒写入。
        private static float outLogFileTime = 0;
        #endregion
        /// <summary>
        /// Filled once in the constructor, so log never has to convert a type to a string per
        /// message.
        /// </summary>
        private static string[] _gLogTypeStr = new string[(int)GLogType.Count];
        private static bool IsRuntimeNoEditor = false;
        /// <summary>
        /// Guards only the creation of the single instance.
        /// </summary>
        private static readonly object _lockObj = new object();
        public static LogToServerCallBack ToServerCallBack;
        /// <summary>
        /// All three flags start true in the constructor, and Init overwrites all three.
        /// </summary>
        public static bool IsFileRight { get; private set; }//是否能输出文件
        public static bool IsConsoleRight { get; private set; }//是否能控制台输入的
        public static bool IsToServerRight { get; private set; }//是否能输出到服务器的

        private static LogAgent _instance;

        /// <summary>
        /// Info, Assert and UnityException take no color and use whatever MyColor currently holds.
        /// </summary>
        public static void Info(string msg, params object[] objs)
        {
            Instance.log(GLogType.Info, msg, objs);
        }
        public static void Warning(string msg, LogColor color = LogColor.Yellow, params object[] objs)
        {
            // The old color is restored after the call, so the argument affects only this one
            // message. Error, Exception and Debug follow the same pattern.
            LogColor tempColor = Instance.MyColor;
            Instance.MyColor = color;
            Instance.log(GLogType.Warning, msg, objs);
            Instance.MyColor = tempColor;
        }
        public static void Error(string msg, LogColor color = LogColor.Red, params object[] objs)
        {
            LogColor tempColor = Instance.MyColor;
            Instance.MyColor = color;
            Instance.log(GLogType.Error, msg, objs);
            Instance.MyColor = tempColor;
        }
        public static void Assert(string msg, params object[] objs)
        {
            Instance.log(GLogType.Assert, msg, objs);
        }
        public static void Exception(string msg, LogColor color = LogColor.LightRed, params object[] objs)
        {
            LogColor tempColor = Instance.MyColor;
            Instance.MyColor = color;
            Instance.log(GLogType.Exception, msg, objs);
            Instance.MyColor = tempColor;
        }
        public static void Debug(string msg, LogColor color = LogColor.White, params object[] objs)
        {
            LogColor tempColor = Instance.MyColor;
            Instance.MyColor = color;
            Instance.log(GLogType.Debug, msg, objs);
            Instance.MyColor = tempColor;
        }
        public static void UnityException(string msg, params object[] objs)
        {
            Instance.log(GLogType.UnityException, msg, objs);
        }
        public static void Close()
        {
            // The buffer is written before the stream closes, because OutToLocalLogFile drops
            // pending text once the stream is null.
            OutToLocalLogFile();
            Instance.OnClose();
        }

        public static void OnTick()
        {
            // With no file open there is nothing to write, and log adds nothing to the buffer in
            // that state either.
            if (Instance.m_fileStream == null)
            {
                return;
            }
            // Example at the default 1 s and 60 fps: each tick subtracts about 0.0167, so the
            // countdown reaches zero after roughly 60 ticks. The next tick then writes the batch
            // and reloads the countdown.
            if (outLogFileTime <= 0)
            {
                outLogFileTime = OutFileWaitTime;
                OutToLocalLogFile();

                return;
            }
            outLogFileTime -= Time.deltaTime;
        }

        static void OutToLocalLogFile()
        {
            try
            {
                if (outLogContent == null || outLogContent.Length == 0)
                {
                    return;
                }
                string sOutPut = outLogContent.ToString();
                // The buffer is emptied before the stream is checked, so with a null stream the
                // pending text is discarded.
                outLogContent.Remove(0, outLogContent.Length);
                if (Instance.m_fileStream == null)
                {
                    return;
                }
                // Each batch gets a header line with the time of day, then the buffered lines.
                // Flush pushes them to disk right away.
                Instance.m_fileStream.WriteLine("============out log time=========={0}=======================", DateTime.Now.ToString("HH:mm:ss"));
                Instance.m_fileStream.WriteLine(sOutPut);
                Instance.m_fileStream.Flush();
            }
            catch (Exception ex)
            {
                // Clears anything left over, so a failed batch is dropped rather than written
                // again on the next tick.
                if (outLogContent != null && outLogContent.Length > 0)
                {
                    outLogContent.Remove(0, outLogContent.Length);
                }
                UnityEngine.Debug.LogError("[Exception]==============OutToLocalLogFile 输出日志异常了==========" + ex.ToString());
            }

        }
        public static void Init(uint[] initAttr, bool isFileRight, bool isConsoleRight, bool isToServerRight)
        { 
            // A closed stream is never reopened, because only the constructor opens one.
            if (!isFileRight)
            {
                Instance.CloseFileStream();
            }
            IsFileRight = isFileRight;
            IsConsoleRight = isConsoleRight;
            IsToServerRight = isToServerRight;
            // A null or empty array keeps the current masks, but the flags set above still apply.
            // A longer array would overrun m_logOutput, whose length is GLogType.Count.
            if (initAttr == null || initAttr.Length == 0)
            {
                return;
            }
            for (int i = 0, imax = initAttr.Length; i < imax; i++)
            {
                Instance.m_logOutput[i] = initAttr[i];
            }

        }
        public static LogAgent Instance
        {
            get
            {
                // Double-checked creation: the constructor runs once, on the first use of any
                // static method here.
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new LogAgent();
                        }
                    }
                }
                return _instance;
            }
        }
        private LogAgent()
        {
            // Outside the editor, console output is disabled in CheckOutput.
            IsRuntimeNoEditor = !Application.isEditor;
            for (int i = 0, imax = _gLogTypeStr.Length; i < imax; i++)
            {
                _gLogTypeStr[i] = ((GLogType)i).ToString();
            }
            IsFileRight = true;
            IsConsoleRight = true;
            IsToServerRight = true;
            // Default routing: most types use all three channels, UnityException skips the
            // console, and Debug skips the server.
            SetLogOutput(GLogType.Info,        LogOutput.Console,    LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.Warning,     LogOutput.Console,    LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.Error,       LogOutput.Console,    LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.Assert,      LogOutput.Console,    LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.Exception,   LogOutput.Console,    LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.UnityException, LogOutput.File,  LogOutput.ToServer);
            SetLogOutput(GLogType.Debug, LogOutput.Console, LogOutput.File);


            string path = Application.persistentDataPath + "/log/";
            try
            {
                if (!Directory.Exists(path))
                {              
                    Directory.CreateDirectory(path);
                }
                else
                {
                    string[] logsFiles = Directory.GetFiles(path);
                    // Once the folder holds MaxLogFileLen (100) or more files, the whole folder is
                    // deleted and recreated, discarding every old log at once.
                    if (logsFiles.Length >= MaxLogFileLen)
                    {
                        Directory.Delete(path, true);
                        Directory.CreateDirectory(path);
                    }
                }
                // In the editor each run gets its own file stamped to the second. In a player
                // build, one file per day is opened in append mode, so runs on the same day share
                // it.
                if (Application.isEditor)
                {
                    string logFilePath = path + "Game_"+ DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".log";
                    UnityEngine.Debug.Log(logFilePath);
                    m_fileStream = new StreamWriter(logFilePath , true);
                }
                else
                {
                    m_fileStream = new StreamWriter(path + "Game_"+ DateTime.Now.ToString("yyyy-MM-dd") + ".log", true);                
                }

            }
            catch
            {
                // If any folder or file step throws, the file channel stays off for this instance.
                // The log call below can reach only the server callback, if one is set, because
                // UnityException has no console bit and the stream is null.
                m_fileStream = null;
                UnityEngine.Debug.LogError("[Error]游戏日志系统 因为游戏双开造成了文件操作异常所以不能操作文件");
                log(GLogType.UnityException, "游戏日志系统 因为游戏双开造成了文件操作异常所以不能操作文件");
            }          

        }


        /// <summary>
        /// Read only during construction, to decide when the log folder is wiped.
        /// </summary>
        public int MaxLogFileLen = 100;


        /// <summary>
        /// Output bit mask per GLogType, indexed by the type's integer value.
        /// </summary>
        private uint[] m_logOutput = new uint[(int)GLogType.Count];
        /// <summary>
        /// Color for the next console message; its value indexes GLog.ColorStrs.
        /// </summary>
        private LogColor myColor;
        public LogColor MyColor
        {
            get { return myColor; }
            set { myColor = value; }
        }
        private StreamWriter m_fileStream;


        /// <summary>
        /// Shared scratch buffer for GetMsg and addColor. Each empties it before returning, so one
        /// call's text never carries into the next.
        /// </summary>
        private StringBuilder contentSB = new StringBuilder();
        private int contentSBLen;
        private void SetLogOutput(GLogType type, params LogOutput[] outputs)
        {
            // Replaces the type's mask rather than merging into it. Called with no outputs, it
            // silences the type.
            m_logOutput[(int)type] = (uint)LogOutput.None;
            for (int i = 0; i < outputs.Length; i++)
            {
                m_logOutput[(int)type] |= (uint)outputs[i];
            }
        }

        private string addColor(string content)
        {
            // Example: with Red, 'abc' becomes '<color=#FF0000>abc</color>'.
            contentSB.Append(GLog.ColorStrs[(int)myColor]);
            contentSB.Append(content);
            contentSB.Append("</color>");
            string rt = contentSB.ToString();
            contentSBLen = contentSB.Length;
            if (contentSBLen > 0)
            {
                contentSB.Remove(0, contentSBLen);
            }
            return rt;
        }
        private string GetMsg(string logTypeStr, string msg, params object[] objs)
        {
            // Builds the time, then '  [Type  ]', then the message, then each extra object's text
            // with no separator. For example, Info with msg 'hp=' and one object 5 ends in '[Info
            // ]hp=5'.
            contentSB.Append(DateTime.Now.ToString("HH:mm:ss"));
            contentSB.Append("  [" + logTypeStr + "  ]");
            contentSB.Append(msg);
            for (int i = 0; i < objs.Length; i++)
            {
                contentSB.Append(objs[i]);
            }
            string rt = contentSB.ToString();
            contentSBLen = contentSB.Length;
            if (contentSBLen > 0)
            {
                contentSB.Remove(0, contentSBLen);
            }
            return rt;
        }
        public void log(GLogType type, string msg, params object[] objs)
        {
            // Every level takes this one path. It formats the text once and sends it to each
            // enabled channel, and any exception is caught and reported, so a logging failure
            // never reaches the caller.
            if (!GLog.print)
            {
                return;
            }
            try
            {
                // A null msg that comes with objects still logs, because appending a null string
                // adds nothing.
                if (string.IsNullOrEmpty(msg) && (objs == null || objs.Length == 0))
                {
                    return;//一个空格都没有的话则不进行任何输出
                }
                int logTypeValue = (int)type;
                uint output = m_logOutput[logTypeValue];
                // A zero mask, for example a type named in none of GLog.Init's lists, means the
                // message is dropped before any formatting.
                if (output == 0)
                {
                    return;
                }
                string msgStr = GetMsg(_gLogTypeStr[logTypeValue], msg, objs);

                bool isConsoleShow = CheckOutput(output, LogOutput.Console);
                if (isConsoleShow == true)
                {
                    string strSend = this.addColor(msgStr);
                    // UnityException has no case here, so even with a Console bit it prints
                    // nothing to the console.
                    switch (type)
                    {
                        case GLogType.Info:
                        case GLogType.Debug:
                            UnityEngine.Debug.Log(strSend);
                            break;
                        case GLogType.Warning:
                            UnityEngine.Debug.LogWarning(strSend);
                            break;
                        case GLogType.Error:
                        case GLogType.Assert:
                        case GLogType.Exception:
                            UnityEngine.Debug.LogError(strSend);
                            break;
                    }
                }
                // File output only appends to the shared buffer; the actual disk write happens
                // later in OutToLocalLogFile.
                if (CheckOutput(output, LogOutput.File) == true && this.m_fileStream != null)
                {
                    if (msgStr == null)
                    {
                        msgStr = GetMsg(_gLogTypeStr[logTypeValue], msg, objs);
                    }
                    outLogContent.AppendLine(msgStr);
                }

                // The server receives the text without color tags, plus whether the console also
                // showed it.
                if (CheckOutput(output, LogOutput.ToServer) == true)
                {//发送到服务器的
                    if (msgStr == null)
                    {
                        msgStr = GetMsg(_gLogTypeStr[logTypeValue], msg, objs);
                    }
                    if (ToServerCallBack != null)
                    {
                        ToServerCallBack(type, msgStr, isConsoleShow);
                    }
                } 
            }
            catch (Exception e)
            {

                 UnityEngine.Debug.LogError("[Exception] Exception occurred: " + e.GetType().Name + ", Message: " + e.Message);
            }
           
        }

        private bool CheckOutput(uint output, LogOutput type)
        {
            // The channel flags act as master switches over the per-type mask: a cleared flag
            // returns false before the bit is tested. Example: output 5 (Console and ToServer)
            // tested for File gives 5 & 2 = 0, so false.
            if (type == LogOutput.Console)
            {
                if (IsRuntimeNoEditor == true)
                {
                    return false;
                }
                if (IsConsoleRight == false)
                {
                    return false;
                }
            }
            else if (type == LogOutput.File)
            {
                if (IsFileRight == false)
                {
                    return false;
                }
            }
            else if (type == LogOutput.ToServer)
            {
                if (IsToServerRight == false)
                {
                    return false;
                }
            }
            return ((output & (uint)type) != 0);
        }



        public  void OnClose()
        {
            CloseFileStream();
        }
        private void CloseFileStream()
        {
            if (m_fileStream != null)
            {
                m_fileStream.Close();
            }
            // Nulling the field makes any later call find no stream and do nothing more.
            m_fileStream = null;
        }
    }
}
