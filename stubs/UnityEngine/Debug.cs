// Stand-in for UnityEngine.Debug: logging to the console (and Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType)
        {
            return logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        }
        /// <summary>
        /// A null message reaches the handler as a null format argument and prints as empty text,
        /// whereas Unity's Logger prints Null. The static Debug methods pass Text(message) first,
        /// so only direct Logger calls differ.
        /// </summary>
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", message); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", message); }
        public void Log(LogType logType, string tag, object message) { Log(logType, tag + ": " + message); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void Log(string tag, object message) { Log(LogType.Log, tag, message); }
        public void LogWarning(string tag, object message) { Log(LogType.Warning, tag, message); }
        public void LogError(string tag, object message) { Log(LogType.Error, tag, message); }
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) { LogException(exception, null); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug
    {
        class ConsoleHandler : ILogHandler
        {
            /// <summary>
            /// The context object is ignored. In Unity it is the object the Editor console selects
            /// when the entry is clicked.
            /// </summary>
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                string text = args == null || args.Length == 0 ? format : string.Format(format, args);
                string prefix = logType == LogType.Log ? "" : logType == LogType.Warning ? "Warning: " : logType == LogType.Assert ? "Assertion failed: " : "Error: ";
                Console.WriteLine(prefix + text);
                Application.RaiseLog(text, "", logType);
            }
            public void LogException(Exception exception, Object context)
            {
                Console.WriteLine("Exception: " + exception);
                Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
            }
        }

        public static ILogger unityLogger { get; } = new Logger(new ConsoleHandler());
        public static ILogger logger { get { return unityLogger; } }
        /// <summary>
        /// This is always true here. In Unity it is false in builds made without the Development
        /// Build option.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static bool developerConsoleVisible { get; set; }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
        public static void Log(object message) { unityLogger.Log(LogType.Log, Text(message)); }
        public static void Log(object message, Object context) { unityLogger.Log(LogType.Log, (object)Text(message), context); }
        public static void LogWarning(object message) { unityLogger.Log(LogType.Warning, Text(message)); }
        public static void LogWarning(object message, Object context) { unityLogger.Log(LogType.Warning, (object)Text(message), context); }
        public static void LogError(object message) { unityLogger.Log(LogType.Error, Text(message)); }
        public static void LogError(object message, Object context) { unityLogger.Log(LogType.Error, (object)Text(message), context); }
        public static void LogAssertion(object message) { unityLogger.Log(LogType.Assert, Text(message)); }
        public static void LogFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Log, format, args); }
        public static void LogFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Log, context, format, args); }
        public static void LogWarningFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, format, args); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, context, format, args); }
        public static void LogErrorFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Error, format, args); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Error, context, format, args); }
        public static void LogException(Exception exception) { unityLogger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { unityLogger.LogException(exception, context); }
        public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, Text(message)); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) unityLogger.Log(LogType.Assert, (object)Text(message), context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) unityLogger.LogFormat(LogType.Assert, format, args); }
        /// <summary>
        /// DrawLine and DrawRay do nothing here, while Unity draws these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// This does nothing here, while Unity pauses the Editor when it is called.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
