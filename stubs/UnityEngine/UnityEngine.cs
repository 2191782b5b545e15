// A plain stand-in of the Unity engine, not the engine itself: only the members that GLog
// calls, so that the library builds and runs in a console program and under tests.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Log,
        Warning,
        Error,
        Exception,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// Raised for every line that Debug writes, as the engine raises it for its console.
        /// </summary>
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The running program's own folder, without a trailing separator.
        /// </summary>
        public static string persistentDataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        /// <summary>
        /// The stand-in plays the editor.
        /// </summary>
        public static bool isEditor
        {
            get { return true; }
        }

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(condition);
            LogCallback callback = logMessageReceived;
            if (callback != null)
            {
                callback(condition, stackTrace, type);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Report(Convert.ToString(message), Environment.StackTrace, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Application.Report(Convert.ToString(message), Environment.StackTrace, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Application.Report(Convert.ToString(message), Environment.StackTrace, LogType.Error);
        }

        /// <summary>
        /// The engine's report of an exception: its type and message, then its stack trace.
        /// </summary>
        public static void LogException(Exception exception)
        {
            Application.Report(exception.GetType().Name + ": " + exception.Message,
                exception.StackTrace ?? string.Empty, LogType.Exception);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the previous frame, set by whoever plays the engine's frame loop.
        /// </summary>
        public static float deltaTime;
    }
}
