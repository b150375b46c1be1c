/*
 * Buffers timestamped import-log lines in memory and writes them to a text file when finalised.
 * The constructor normally calls InitialiseLog, which starts the buffer with a separator and a
 * first message. AppendLog and AppendSubLog add lines only while the log is initialised and not
 * terminated. FinaliseLog appends a closing message and separator, then builds a timestamped path
 * in the import log folder. Only a successful write clears the buffer and marks the log
 * terminated; otherwise the buffer is kept and FinaliseLog can be called again.
 */
using System.Text;
using System.IO;

using CODE.Framework.Core.Utilities;

namespace CalriRen.Services.Implementation.Utility
{
    public class ImportLog
    {
        StringBuilder _sb;
        const string _logFileName = "CalriRen3-ImportLog";
        const string _logExtension = ".txt";
        const string _logBreak = "-----------------------------------------------------------------------------------------------------------";
        string _logOutputLocation;
        bool _terminated;
        bool _initialised;
        public string LogLocation { get => _logOutputLocation; set => _logOutputLocation = value; }
        public bool Terminated { get => _terminated; set => _terminated = value; }
        public bool Initialised { get => _initialised; set => _initialised = value; }
        /// <summary>
        /// Passing false defers InitialiseLog; until it runs, _sb is null and every append is
        /// ignored.
        /// </summary>
        public ImportLog(bool initialise = true) {
            if (initialise) {
                InitialiseLog();
            }
        }
        public void InitialiseLog(string firstMessage = "Log Initialized") {
            // A repeat call leaves the current buffer intact. After a successful FinaliseLog,
            // Initialised is false again, so a new log can be started.
            if (Initialised) return;
            Initialised = true;
            Terminated = false;
            firstMessage = firstMessage.IsNullOrWhiteSpace() ? "Log Initialized" : firstMessage;
            _sb = new StringBuilder($"{_logBreak}{System.Environment.NewLine}{System.DateTime.Now:yyyy/MM/dd HH:mm:ss}: {firstMessage}{System.Environment.NewLine}");
        }
        public void AppendLog(string message) {
            if (_sb == null || message.IsNullOrWhiteSpace() || !Initialised || Terminated) return;
            _sb.AppendLine($"{System.DateTime.Now:yyyy/MM/dd HH:mm:ss}: {message}");
        }
        public void AppendSubLog(string message, int indentDepth = 1, bool includeTime = false) {
            if (_sb == null || message.IsNullOrWhiteSpace() || !Initialised || Terminated) return;
            // Depths below 1 become 1. Depth 1 gives four spaces and "*  "; depth 2 gives eight
            // spaces and "-  ".
            indentDepth = indentDepth < 1 ? 1 : indentDepth;
            string toLog = message ?? "";
            string indent = string.Empty;
            string indentString = "    ";
            for (int i = 0; i < indentDepth; i++) {
                indent += indentString;
            }
            string prefix = "*  ";
            if (indentDepth != 1) {
                prefix = "-  ";
            }
            _sb.AppendLine((includeTime ? $"{System.DateTime.Now:yyyy/MM/dd HH:mm:ss}: " : string.Empty) + indent + prefix + toLog);
        }
        public void FinaliseLog(string lastMessage = "Log Finalised") {
            if (!Initialised || Terminated) return;
            lastMessage = lastMessage.IsNullOrWhiteSpace() ? "Log Finalised" : lastMessage;
            // The closing line goes through AppendLog, so it gets a timestamp, and the separator
            // follows on its own line.
            AppendLog($"{lastMessage}{System.Environment.NewLine}{_logBreak}");
            // Second-resolution stamp, e.g. CalriRen3-ImportLog_20240131T154502.txt; two
            // finalisations in the same second share one file, and WriteLog then appends.
            LogLocation = $"{Path.Combine(Utilities.ImportLogFolderLocation, _logFileName)}_{System.DateTime.Now:yyyyMMddTHHmmss}{_logExtension}";
            // State is cleared only when the folder is available and the write reports success. On
            // failure the buffer and flags stay as they are.
            if (FileUtilities.MakeDirectoryPathwayAvailable(Directory.GetParent(LogLocation).FullName) && WriteLog(_sb.ToString(), LogLocation)) {
                Terminated = true;
                Initialised = false;
                _sb = null;
                LoggingMediator.Log($"{System.Environment.NewLine}Wrote import log to: {LogLocation}", LogEventType.SystemMessages);
            } else {
                LoggingMediator.Log($"{System.Environment.NewLine}Failed to write import log", LogEventType.Error);
            }
        }
        bool WriteLog(string toWrite, string location) {
            // An empty buffer counts as a failed write. Success is judged only by the file
            // existing afterwards.
            if (toWrite.IsNullOrWhiteSpace()) return false;
            if (File.Exists(location)) {
                File.AppendAllText(location, toWrite);
            } else {
                File.WriteAllText(location, toWrite);
            }
            return File.Exists(location);
        }
    }
}
