/*
 * Shared helpers for the service layer. Validators return a pair of a success flag and a message
 * that is empty on success and names the failing record otherwise. Duration helpers sum each
 * pair's Duration and format the total as minutes. UniqueProtocolName derives a free "#n" name,
 * checking a caller-supplied list before querying the database. RegisterLogging adds the file
 * logger first, so the later folder migration and log trimming can report their own failures
 * through LoggingMediator.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using Microsoft.Reporting.WebForms;
using System.Text.RegularExpressions;

namespace CalriRen.Services.Implementation
{
    public static class Utilities
    {
        #region Public Fields
        /// <summary>
        /// A mutable static field evaluated once, when the type initializes, from the current
        /// user's Desktop folder.
        /// </summary>
        public static string ImportLogFolderLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "CalriRen Import Logs");

        /// <summary>
        /// A property, so the path is rebuilt from DatabaseUtilities.GetAppDataPath() on every
        /// read.
        /// </summary>
        public static string LogFolderLocation => Path.Combine(DatabaseUtilities.GetAppDataPath(), "CalriRen Logs");
        #endregion Public Fields

        /// <summary>
        /// Throws when list or records is null or records is empty. Otherwise the result is true
        /// only if every record is non-blank and equals some list entry, ignoring case. Example:
        /// list ["A","b"] with records "a","B" gives true; with records "a","" it gives false.
        /// </summary>
        public static bool ListContains(this List<string> list, params string[] records)
        {
            if (!(list != null && records != null) || records.Length < 1) throw new Exception("Input parameters were NULL or EMPTY.");

            foreach (var record in records)
            {
                if (!((!record.IsNullOrWhiteSpace()) && list.Any(s => s.Equals(record, StringComparison.OrdinalIgnoreCase))))
                {
                    return false;
                }
            }

            return true;
        }

        public static DateTime GetValidDate(this object dt)
        {
            return CalriRenDateParse(dt.ToString());
        }

        /// <summary>
        /// Tries a culture-dependent general parse first, then the invariant formats MMddyy,
        /// MM/dd/yy and MM/dd/yyyy in that order. If all fail, today's date is used. Only the date
        /// part is kept: the time is replaced by the current hour and minute with seconds at zero,
        /// so two calls in the same minute give equal values.
        /// </summary>
        public static DateTime CalriRenDateParse(string dateToParse)
        {
            var result = new DateTime();
            if (DateTime.TryParse(dateToParse, out result))
            {

            }
            else if (DateTime.TryParseExact(dateToParse, "MMddyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {

            }
            else if (DateTime.TryParseExact(dateToParse, "MM/dd/yy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {

            }
            else if (DateTime.TryParseExact(dateToParse, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
            {

            }
            else
            {
                result = DateTime.Now;
            }

            return new DateTime(result.Year, result.Month, result.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for an unknown name. A numeric
        /// string parses to that number even when no member has it.
        /// </summary>
        public static WaveShape StringToWaveShape(string name)
        {
            if (name.IsNullOrWhiteSpace()) throw new Exception("WaveShape name was NULL or WhiteSpace.");

            return (WaveShape)Enum.Parse(typeof(WaveShape), name);
        }

        public static Polarity StringToPolarity(string name)
        {
            if (name.IsNullOrWhiteSpace()) throw new Exception("Polarity name was NULL or WhiteSpace.");

            return (Polarity)Enum.Parse(typeof(Polarity), name);
        }

        /// <summary>
        /// Counts exact character matches; for example "a-b-c" with '-' gives 2.
        /// </summary>
        public static int CharOccurances(string input, char toCheck)
        {
            var i = 0;
            foreach (var c in input)
            {
                if (c == toCheck) i++;
            }
            return i;
        }

        /// <summary>
        /// Builds parameters looked up by name in the report definition. A missing expiration date
        /// becomes the placeholder " / / ", and the client ID is passed as text.
        /// </summary>
        public static List<ReportParameter> CreateProgramReportParameters(ProgramReportParameters reportParameters)
        {
            return new List<ReportParameter>
            {
                new ReportParameter("ClientName", reportParameters.GetClientName()),
                new ReportParameter("Address", reportParameters.address),
                new ReportParameter("CityStateZip", reportParameters.GetCityStateZip()),
                new ReportParameter("HomePhone", reportParameters.homePhone),
                new ReportParameter("WorkPhone", reportParameters.workPhone),
                new ReportParameter("CellPhone", reportParameters.cellPhone),
                new ReportParameter("Notes", reportParameters.note),
                new ReportParameter("Doctor", reportParameters.doctor),
                new ReportParameter("MaxRunTime", reportParameters.maximumRunTime),
                new ReportParameter("ExpirationDate", reportParameters.expirationDate.HasValue ? reportParameters.expirationDate.Value.ToShortDateString() : " / / "),
                new ReportParameter("ClientID", reportParameters.clientID.ToString()),
                new ReportParameter("Duration", reportParameters.duration),
                new ReportParameter("Email", reportParameters.email)
            };
        }

        /// <summary>
        /// Requires non-blank text and none of the characters rejected by ValidCharacters.
        /// </summary>
        public static bool ValidProtocolName(this string protocolName)
        {
            return (!string.IsNullOrWhiteSpace(protocolName)) && ValidCharacters(protocolName);
        }

        /// <summary>
        /// Unlike ValidProtocolName, blank text passes here; only the bracket characters are
        /// rejected.
        /// </summary>
        public static bool ValidLine2(string line2)
        {
            return ValidCharacters(line2);
        }

        /// <summary>
        /// The character class matches any of [ ] &lt; &gt;, so for example "Name&lt;1&gt;" fails
        /// while "Name-1" passes. InvalidProtocolCharacters lists the same four characters, so the
        /// two must change together.
        /// </summary>
        public static bool ValidCharacters(string value)
        {
            if (Regex.IsMatch(value, @"[\[\]<>]")) return false;
            return true;
        }

        public static string InvalidProtocolCharacters()
        {
            var characters = new List<string>
            {
                "[", "]", "<", ">"
            };
            return characters.ToDotPointList("-", 1);
        }

        /// <summary>
        /// Checks run in a fixed order and return at the first failure, with the sequence number in
        /// the message. Accepted ranges are frequencies above 0 up to 999, current from 10 to 720,
        /// and duration from 1 to 999. Example: freq1 5, freq2 0 and current 800 reports only the
        /// Frequency2 problem.
        /// </summary>
        private static KeyValuePair<bool, string> ValidFrequencyPairInternal(int seq, decimal freq1, decimal freq2, int current, int duration)
        {
            if (freq1 <= decimal.Zero)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Frequency1 is fewer than, or equal to, 0).");
            }
            else if (freq1 > 999)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Frequency1 is greater than 999).");
            }
            else if (freq2 <= decimal.Zero)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Frequency2 is fewer than, or equal to, 0).");
            }
            else if (freq2 > 999)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Frequency2 is greater than 999).");
            }
            else if (current < 10)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Current is fewer than 10).");
            }
            else if (current > 720)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Current is greater than 720).");
            }
            else if (!(duration > 0))
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Duration is fewer than, or equal to, 0).");
            }
            else if (duration > 999)
            {
                return new KeyValuePair<bool, string>(false, $"SEQ: {seq} (Duration is greater than 999).");
            }

            return new KeyValuePair<bool, string>(true, "");
        }

        /// <summary>
        /// Requires a client ID of at least 1 before the shared range checks.
        /// </summary>
        public static KeyValuePair<bool, string> ValidClientFrequencyPair(this ClientFrequencyPairInformation fp)
        {
            if (fp == null) return new KeyValuePair<bool, string>(false, "Frequency Pair was invalid (no data).");
            if (fp.ClientID < 1)
            {
                return new KeyValuePair<bool, string>(false, $"Protocol SEQ: {fp.Sequence} had an invalid Client ID.");
            }

            return ValidFrequencyPairInternal(fp.Sequence, fp.Frequency1, fp.Frequency2, fp.Current, fp.Duration);
        }

        /// <summary>
        /// Same as ValidClientFrequencyPair without the client ID check, and not an extension
        /// method.
        /// </summary>
        public static KeyValuePair<bool, string> ValidClientFrequencyPairImport(ClientFrequencyPairInformation fp)
        {
            if (fp == null) return new KeyValuePair<bool, string>(false, "Frequency Pair was invalid (no data).");

            return ValidFrequencyPairInternal(fp.Sequence, fp.Frequency1, fp.Frequency2, fp.Current, fp.Duration);
        }

        public static KeyValuePair<bool, string> ValidFrequencyPair(this FrequencyPairInformation fp)
        {
            if (fp == null) return new KeyValuePair<bool, string>(false, "Frequency Pair was invalid (no data).");

            return ValidFrequencyPairInternal(fp.Sequence, fp.Frequency1, fp.Frequency2, fp.Current, fp.Duration);
        }
        /// <summary>
        /// Only the name is validated. Seq and code serve just to identify the record in the
        /// message, preferring SEQ, then Code, else "unidentifiable".
        /// </summary>
        private static KeyValuePair<bool, string> ValidProtocolInternal(string protocolName, string seq, string code)
        {
            if (string.IsNullOrWhiteSpace(protocolName))
            {
                var name = string.Empty;
                if (string.IsNullOrWhiteSpace(seq))
                {
                    if (string.IsNullOrWhiteSpace(code))
                    {
                        name = "unidentifiable";
                    }
                    else
                    {
                        name = "Code: " + code;
                    }
                }
                else
                {
                    name = "SEQ: " + seq;
                }
                return new KeyValuePair<bool, string>(false, "Protocol (" + name + ") Name was empty.");
            }

            return new KeyValuePair<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// Requires a client ID of at least 1. The sequence is passed as text so an empty-name
        /// message identifies the record by SEQ.
        /// </summary>
        public static KeyValuePair<bool, string> ValidClientProtocol(this ClientProtocolInformation cp)
        {
            if (cp == null) return new KeyValuePair<bool, string>(false, "Client Protocol was invalid (no data).");
            if (cp.ClientID < 1)
            {
                return new KeyValuePair<bool, string>(false, "Protocol " + cp.ProtocolName + " had an invalid Client ID.");
            }

            return ValidProtocolInternal(cp.ProtocolName, cp.Sequence.ToString(), string.Empty);
        }

        public static KeyValuePair<bool, string> ValidClientProtocolImport(ClientProtocolInformation cp)
        {
            if (cp == null) return new KeyValuePair<bool, string>(false, "Client Protocol was invalid (no data).");

            return ValidProtocolInternal(cp.ProtocolName, cp.Sequence.ToString(), string.Empty);
        }

        /// <summary>
        /// The code is checked before the name, so a record missing both reports the empty code.
        /// The code then identifies the record in any name message.
        /// </summary>
        public static KeyValuePair<bool, string> ValidProtocol(this ProtocolInformation p)
        {
            if (p == null) return new KeyValuePair<bool, string>(false, "Protocol was invalid (no data).");

            if (p.ProtocolCode.IsNullOrWhiteSpace())
            {
                return new KeyValuePair<bool, string>(false, "Protocol Code was empty (Name: " + p.ProtocolName + ").");
            }

            return ValidProtocolInternal(p.ProtocolName, string.Empty, p.ProtocolCode);
        }

        /// <summary>
        /// Checks the client ID before the note text. The failure message includes the creation
        /// time only when one is set.
        /// </summary>
        public static KeyValuePair<bool, string> ValidClientNote(this ClientNoteInformation note)
        {
            if (note == null) return new KeyValuePair<bool, string>(false, "Client Note was invalid (no data).");

            if (note.ClientID < 1)
            {
                return new KeyValuePair<bool, string>(false, "Client Note had an invalid Client ID.");
            }
            else if (note.Note.IsNullOrWhiteSpace())
            {
                return new KeyValuePair<bool, string>(false, "Note" + (note.DateCreated.HasValue ? $" from {note.DateCreated:yyyy/MM/dd HH:mm:ss}" : string.Empty) + " was invalid");
            }

            return new KeyValuePair<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// An empty string means the sequence is acceptable; a null list fails but an empty list
        /// passes. Sorting works on a new list, so the caller's order is untouched. Only the lowest
        /// and highest values are compared with 1 and the count. Example: 1,2,4 fails because 4 is
        /// not 3, and 2,3 fails because it does not start at 1.
        /// </summary>
        public static string SequenceCheck(this List<FrequencyPairInformation> fps)
        {
            if (fps == null) return "No associated Frequency Pairs";
            if (fps.Count < 1) return string.Empty;

            var copy = fps.OrderBy(x => x.Sequence).ToList();
            if (copy[0].Sequence != 1 || copy[copy.Count - 1].Sequence != copy.Count)
            {
                return "Frequency Pairs out of sequence";
            }

            return string.Empty;
        }

        /// <summary>
        /// Same rule as the FrequencyPairInformation overload, with its own messages.
        /// </summary>
        public static string SequenceCheck(this List<ClientFrequencyPairInformation> fps)
        {
            if (fps == null) return "No associated Client Frequency Pairs";
            if (fps.Count < 1) return string.Empty;

            var copy = fps.OrderBy(x => x.Sequence).ToList();
            if (copy[0].Sequence != 1 || copy[copy.Count - 1].Sequence != copy.Count)
            {
                return "Client Frequency Pairs out of sequence";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns empty text on failure, so callers must check for it. A blank name starts as
        /// "New-Protocol". Each pass strips trailing digits plus one '#' before them, increments
        /// that number, trims the base so the name stays within MaxProtocolNameCharacters, and
        /// appends "#n". A candidate is accepted only if it is absent from protocols, ignoring
        /// case, and the database lookup finds no protocol. Example: "Sweep" gives "Sweep#1", then
        /// "Sweep#2" if that is taken; "Sweep#7" and "Sweep7" both give "Sweep#8".
        /// </summary>
        public static string UniqueProtocolName(this string currentName, List<ClientProtocolInformation> protocols = null)
        {
            if (currentName.IsNullOrWhiteSpace())
            {
                currentName = "New-Protocol";
            }
            var potentialName = string.Empty;
            var fallbackIterator = 0;
            var potentialNameInner = currentName;
            while (string.IsNullOrWhiteSpace(potentialName))
            {
                // On later passes the candidate always ends in "#n", so this branch reads n back
                // and the next candidate uses n+1.
                var charEnd = potentialNameInner.Last();
                if (char.IsDigit(charEnd))
                {
                    var digits = string.Empty;
                    var cToRemove = 0;
                    var iterator = potentialNameInner.Length;
                    while (iterator-- > 0)
                    {
                        if (char.IsDigit(potentialNameInner[iterator]))
                        {
                            digits = potentialNameInner[iterator] + digits;
                            cToRemove++;
                        }
                        else
                        {
                            if (potentialNameInner[iterator] == '#')
                            {
                                cToRemove++;
                            }

                            break;
                        }
                    }

                    // Fails when the digit run is too long for an int, for example eleven digits;
                    // the name is logged and empty text is returned.
                    if (!int.TryParse(digits, out fallbackIterator))
                    {
                        LoggingMediator.Log($"Failed to parse name digit for '{currentName}'.", LogEventType.Critical);
                        return string.Empty;
                    }
                    potentialNameInner = potentialNameInner.Substring(0, potentialNameInner.Length - cToRemove);
                }

                fallbackIterator++;
                var suffixLength = fallbackIterator.ToString().Length + 1;
                // Truncating to MaxProtocolNameCharacters minus the suffix length leaves room for
                // "#" and the digits, so the final name is at most MaxProtocolNameCharacters
                // characters.
                if (DatabaseUtilities.MaxProtocolNameCharacters <= potentialNameInner.Length + suffixLength)
                {
                    if (suffixLength >= DatabaseUtilities.MaxProtocolNameCharacters)
                    {
                        LoggingMediator.Log($"Protocol Name, {fallbackIterator}, reached maximum possible appended digits.", LogEventType.Critical);
                        return string.Empty;
                    }

                    potentialNameInner = potentialNameInner.Substring(0, DatabaseUtilities.MaxProtocolNameCharacters - suffixLength);
                }

                potentialNameInner = $"{potentialNameInner}#{fallbackIterator}";
                // Checking the caller's list first avoids a database query for names already known
                // to be taken; continue restarts the loop with this candidate, whose number gets
                // incremented.
                if (protocols != null && protocols.Any(x => x.ProtocolName.ToLowerInvariant() == potentialNameInner.ToLowerInvariant()))
                {
                    continue;
                }

                using (var conn = DatabaseUtilities.ConnectToDataBase())
                {
                    conn.Open();
                    var req = new GetProtocolByNameRequest
                    {
                        ProtocolName = potentialNameInner
                    };
                    var resp = conn.GetProtocolByName(req);
                    // A null response, a null protocol or an ID of -1 all count as the name being
                    // free.
                    if (resp == null || resp.Protocol == null || resp.Protocol.ID == -1)
                    {
                        potentialName = potentialNameInner;
                        break;
                    }
                }
            }

            return potentialName;
        }

        /// <summary>
        /// All four GetProtocolDuration overloads sum the Duration of each pair and return 0 for a
        /// null or empty input.
        /// </summary>
        public static int GetProtocolDuration(this ProtocolInformation protocol)
        {
            if (protocol == null || protocol.FrequencyPairs == null || protocol.FrequencyPairs.Count < 1) return 0;

            var duration = 0;
            foreach (var fp in protocol.FrequencyPairs)
            {
                duration += fp.Duration;
            }

            return duration;
        }

        public static int GetProtocolDuration(this List<FrequencyPairInformation> frequencyPairs)
        {
            if (frequencyPairs == null || frequencyPairs.Count < 1) return 0;

            var duration = 0;
            foreach (var fp in frequencyPairs)
            {
                duration += fp.Duration;
            }

            return duration;
        }

        public static int GetProtocolDuration(List<ClientFrequencyPairInformation> frequencyPairs)
        {
            if (frequencyPairs == null || frequencyPairs.Count < 1) return 0;

            var duration = 0;
            foreach (var fp in frequencyPairs)
            {
                duration += fp.Duration;
            }

            return duration;
        }

        public static int GetProtocolDuration(ClientProtocolInformation protocol)
        {
            if (protocol == null || protocol.Frequencies == null || protocol.Frequencies.Count < 1) return 0;

            var duration = 0;
            foreach (var fp in protocol.Frequencies)
            {
                duration += fp.Duration;
            }

            return duration;
        }

        /// <summary>
        /// Null protocols and protocols without pairs are skipped. The total is formatted by
        /// HourMinuteFormat, which treats it as minutes.
        /// </summary>
        public static string GetProtocolsDuration(List<ClientProtocolInformation> protocols)
        {
            if (protocols == null || protocols.Count < 1) return HourMinuteFormat(0);

            var duration = 0;
            foreach (var protocol in protocols)
            {
                if (protocol == null || protocol.Frequencies == null || protocol.Frequencies.Count < 1) continue;

                foreach (var fp in protocol.Frequencies)
                {
                    duration += fp.Duration;
                }
            }

            return HourMinuteFormat(duration);
        }

        public static string GetProtocolsDuration(List<ProtocolInformation> protocols)
        {
            if (protocols == null || protocols.Count < 1) return HourMinuteFormat(0);

            var duration = 0;
            foreach (var protocol in protocols)
            {
                if (protocol == null || protocol.FrequencyPairs == null || protocol.FrequencyPairs.Count < 1) continue;

                foreach (var fp in protocol.FrequencyPairs)
                {
                    duration += fp.Duration;
                }
            }

            return HourMinuteFormat(duration);
        }

        /// <summary>
        /// Chooses the format by the largest non-zero unit. Examples: 45 gives "45m", 150 gives "2h
        /// 30m", 1500 gives "1d 1h 0m".
        /// </summary>
        public static string HourMinuteFormat(float duration)
        {
            var time = TimeSpan.FromMinutes(duration);
            return time.Days > 0 ? DayHourMinuteFormat(time) : time.Hours > 0 ? $"{time.Hours}h {time.Minutes}m" : MinuteFormat(time);
        }

        /// <summary>
        /// Shows only the minutes component, so 90 gives "30m", not "90m".
        /// </summary>
        public static string MinuteFormat(float duration)
        {
            var time = TimeSpan.FromMinutes(duration);
            return $"{time.Minutes}m";
        }

        public static string MinuteFormat(TimeSpan ts)
        {
            return $"{ts.Minutes}m";
        }

        public static string DayHourMinuteFormat(TimeSpan ts)
        {
            return $"{ts.Days}d {ts.Hours}h {ts.Minutes}m";
        }

        /// <summary>
        /// Renames every "IsPrint" to "IsSelect". When "ProtocolCode" occurs exactly once and the
        /// text does not already start with '[', the text is wrapped in square brackets. Text with
        /// zero or several occurrences is left unwrapped.
        /// </summary>
        public static string UpdateToCurrentFormat(string value)
        {
            if (value.IsNullOrWhiteSpace()) return string.Empty;
            var result = value;

            if (value.Contains("IsPrint"))
            {
                result = value.Replace("IsPrint", "IsSelect");
            }

            if (Regex.Matches(result, "ProtocolCode").Count == 1 && result[0] != '[')
            {
                result = "[" + result + "]";
            }

            return result;
        }

        /// <summary>
        /// The logger is registered before the folder migration and trimming so that their caught
        /// exceptions are logged. The active log lives under the local app data path, while old
        /// logs migrate to LogFolderLocation.
        /// </summary>
        internal static void RegisterLogging()
        {
            var logLoc = Path.Combine(DatabaseUtilities.GetLocalAppDataPath(), "CalriRen Logs");
            FileUtilities.MakeDirectoryPathwayAvailable(logLoc);

            var logger = new SingleFileLogger(logLoc, "CalriRenLog.txt");
            LoggingMediator.AddLogger(logger);

            MoveOldLogDirectory();
            TrimLog(Path.Combine(logLoc, "CalriRenLog.txt"));
        }

        /// <summary>
        /// Logs to LogFolderLocation directly and skips the old-folder migration.
        /// </summary>
        internal static void RegisterNetworkLogging()
        {
            FileUtilities.MakeDirectoryPathwayAvailable(LogFolderLocation);

            var logger = new SingleFileLogger(LogFolderLocation, "CalriRenLog.txt");
            LoggingMediator.AddLogger(logger);

            TrimLog(Path.Combine(LogFolderLocation, "CalriRenLog.txt"));
        }

        private static void TrimLog(string logLocation)
        {
            var logFile = new FileInfo(logLocation);
            if (logFile.Exists && logFile.Length > 100000)
            {
                try
                {
                    var oldLines = File.ReadAllLines(logFile.FullName);
                    var newLines = oldLines.Skip(Math.Max(0, oldLines.Length - 1200)).ToList();
                    newLines.Insert(0, $"\r\n*------------------------*\r\n|      Log Trimmed       |\r\n| {DateTime.Now:yyyy/MM/dd HH:mm:ss tt} |\r\n*------------------------*\r\n");

                    if (logFile.Exists) File.Delete(logLocation);//Delete original file

                    File.WriteAllLines(logLocation, newLines.ToArray());//Write new one
                }
                catch (Exception x)
                {
                    LoggingMediator.Log(x, LogEventType.Exception);
                }
            }
        }

        /// <summary>
        /// Moves logs from the Personal folder. If LogFolderLocation exists, each top-level file is
        /// moved there with its extension replaced by "_old.txt" and the old folder is then
        /// deleted. Otherwise the whole folder is moved after its parent is created. File.Move
        /// throws when a target name already exists; the catch logs it and leaves the remaining
        /// files and the old folder in place.
        /// </summary>
        private static void MoveOldLogDirectory()
        {
            var oldLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "CalriRen Logs");
            try
            {
                if (Directory.Exists(oldLocation))
                {
                    if (Directory.Exists(LogFolderLocation))
                    {
                        foreach (var file in Directory.GetFiles(oldLocation))
                        {
                            File.Move(file, Path.Combine(LogFolderLocation, Path.GetFileNameWithoutExtension(file) + "_old.txt"));
                        }

                        Directory.Delete(oldLocation, true);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(LogFolderLocation));
                        Directory.Move(oldLocation, LogFolderLocation);
                    }
                }
            }
            catch (Exception x)
            {
                LoggingMediator.Log(x, LogEventType.Exception);
            }
        }
    }
}
