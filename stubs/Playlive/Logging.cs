// Stand-in for the Playlive SDK logging: a logger with named channels that can be muted, writing
// through the engine's log.
using System.Collections.Generic;

namespace Selrolor.Playlive.Logging
{
    public enum LogSeverity
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public interface ILog
    {
        void Log(string channel, LogSeverity severity, string message);
        void MuteChannel(string channel);
    }

    public class MultiChannelLogger : ILog
    {
        readonly HashSet<string> muted = new HashSet<string>();
        readonly UnityEngine.ILogger logger;

        public MultiChannelLogger(UnityEngine.ILogger logger)
        {
            this.logger = logger ?? UnityEngine.Debug.unityLogger;
        }

        public void MuteChannel(string channel)
        {
            muted.Add(channel);
        }

        public void Log(string channel, LogSeverity severity, string message)
        {
            if (muted.Contains(channel))
                return;
            UnityEngine.LogType type = severity == LogSeverity.Error ? UnityEngine.LogType.Error
                : severity == LogSeverity.Warning ? UnityEngine.LogType.Warning : UnityEngine.LogType.Log;
            logger.Log(type, "[" + channel + "] " + message);
        }
    }
}
