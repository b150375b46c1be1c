// Stand-in for CODE.Framework.Core.Utilities logging (LoggingMediator, LogEventType, SingleFileLogger): appends log lines to files.
using System;
using System.Collections.Generic;
using System.IO;

namespace CODE.Framework.Core.Utilities
{
    public enum LogEventType
    {
        Undefined,
        Information,
        Warning,
        Exception,
        Error,
        Critical,
        Success,
        Debug,
        SystemMessages
    }

    public interface ILogger
    {
        void Log(string message, LogEventType type);
    }

    /// <summary>
    /// Appends each entry as "timestamp [type] message" to one file in the given folder.
    /// </summary>
    public class SingleFileLogger : ILogger
    {
        private static readonly object _fileLock = new object();

        public SingleFileLogger(string folder, string fileName)
        {
            FilePath = Path.Combine(folder, fileName);
        }

        public string FilePath { get; }

        public void Log(string message, LogEventType type)
        {
            lock (_fileLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}");
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Logging is called from catch blocks; a log file that cannot be written must not throw there.
                }
            }
        }
    }

    public static class LoggingMediator
    {
        private static readonly List<ILogger> _loggers = new List<ILogger>();

        public static void AddLogger(ILogger logger)
        {
            lock (_loggers) _loggers.Add(logger);
        }

        public static void ClearLoggers()
        {
            lock (_loggers) _loggers.Clear();
        }

        public static void Log(string message, LogEventType type = LogEventType.Information)
        {
            ILogger[] loggers;
            lock (_loggers) loggers = _loggers.ToArray();
            foreach (var logger in loggers)
                logger.Log(message, type);
        }

        public static void Log(Exception exception, LogEventType type = LogEventType.Exception) => Log(exception?.ToString(), type);

        public static void Log(string message, Exception exception, LogEventType type = LogEventType.Exception) => Log(message + Environment.NewLine + exception, type);
    }
}
