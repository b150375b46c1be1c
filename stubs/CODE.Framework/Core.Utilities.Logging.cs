// Stand-in for CODE.Framework.Core.Utilities logging (LoggingMediator, LogEventType, SingleFileLogger): appends log lines to files.
using System;
using System.Collections.Generic;
using System.IO;

namespace CODE.Framework.Core.Utilities
{
    public enum LogEventType
    {
        Information,
        Warning,
        Exception,
        Error,
        Critical,
        Success,
        Debug,
        SystemMessages
    }

    /// <summary>
    /// Appends each entry as "timestamp [type] message" to one file in the given folder.
    /// </summary>
    public class SingleFileLogger
    {
        private static readonly object _fileLock = new object();

        private readonly string _filePath;

        public SingleFileLogger(string folder, string fileName)
        {
            _filePath = Path.Combine(folder, fileName);
        }

        public void Log(string message, LogEventType type)
        {
            lock (_fileLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                    File.AppendAllText(_filePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}");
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
        private static readonly List<SingleFileLogger> _loggers = new List<SingleFileLogger>();

        public static void AddLogger(SingleFileLogger logger)
        {
            lock (_loggers) _loggers.Add(logger);
        }

        public static void ClearLoggers()
        {
            lock (_loggers) _loggers.Clear();
        }

        public static void Log(string message, LogEventType type = LogEventType.Information)
        {
            SingleFileLogger[] loggers;
            lock (_loggers) loggers = _loggers.ToArray();
            foreach (var logger in loggers)
                logger.Log(message, type);
        }

        public static void Log(Exception exception, LogEventType type = LogEventType.Exception) => Log(exception?.ToString(), type);

        public static void Log(string message, Exception exception, LogEventType type = LogEventType.Exception) => Log(message + Environment.NewLine + exception, type);
    }
}
