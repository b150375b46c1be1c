/*
 * Gathers extension methods used across the service: string helpers for trimming, punctuation and
 * file-extension handling, display formatting that turns lists, notes and camel-case names into
 * readable text, and checked wrappers for SQLite commands and parameter collections. The
 * enum-to-name helpers supply the waveshape and polarity text that WriteCsv puts into CSV columns.
 * The only shared state is a regex built lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;

namespace CalriRen.Services.Implementation
{
    public static class Extensions
    {
        #region Regex

        /// <summary>
        /// Created by the first RemovePunctuation call and then reused for every later call.
        /// </summary>
        private static Regex PunctuationStrip;

        #endregion Regex

        #region All Contexts

        public static bool IsNullOrWhiteSpace(this string input) => string.IsNullOrWhiteSpace(input);

        /// <summary>
        /// A null or whitespace-only input gives an empty string; otherwise the input is trimmed,
        /// so "  ab " becomes "ab".
        /// </summary>
        public static string ToNonEmptyTrimmedString(this string input) => IsNullOrWhiteSpace(input) ? string.Empty : input.Trim();

        #endregion All Contexts

        #region SQLite Context

        /// <summary>
        /// Throws before executing if the command is null, has no connection, has a connection that
        /// is not open, or has blank text. An exception during execution is logged and reported as
        /// false.
        /// </summary>
        public static bool ExecuteNonQuery(this SQLiteCommand command, out int affected)
        {
            if (command == null)
                throw new Exception("Command was NULL.");

            if (command.Connection is null)
                throw new Exception("Provided Command has a NULL connection.");

            if (command.Connection.State != System.Data.ConnectionState.Open)
                throw new Exception("Provided Command connection is not open.");

            if (IsNullOrWhiteSpace(command.CommandText))
                throw new Exception("Command has not been provided command text.");

            // Assigned before the try so the out value is set on the failure path; it stays 0 when
            // execution throws.
            affected = 0;

            try
            {
                affected = command.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
            }

            return false;
        }

        public static void AddParamRange(this SQLiteParameterCollection collection, params SQLiteParameter[] parameters)
        {
            if (collection is null)
                throw new Exception("Collection is null!");

            // A call with no arguments passes an empty array and throws here.
            if (parameters.Length == 0)
                throw new Exception("No parameters supplied.");

            foreach (SQLiteParameter parameter in parameters)
            {
                collection.Add(parameter);
            }
        }

        #endregion SQLite Context

        #region String Contexts

        /// <summary>
        /// With a null source, the null-conditional gives a null int?, and comparing null with
        /// &gt;= 0 yields false.
        /// </summary>
        public static bool Contains(this string source,
                                string toCheck,
                                StringComparison comp) => source?.IndexOf(toCheck, comp) >= 0;

        /// <summary>
        /// Enum.GetName returns null for a value that matches no defined member.
        /// </summary>
        public static string ToWaveshapeString(this WaveShape waveShape) => Enum.GetName(typeof(WaveShape), waveShape);

        public static string ToPolarityString(this Polarity polarity) => Enum.GetName(typeof(Polarity), polarity);

        public static string RemovePunctuation(this string input)
        {
            if (PunctuationStrip is null)
            {
                // Keeps letters of either case, digits, hyphen, dot and space, and removes runs of
                // anything else; "a/b!c" becomes "abc".
                PunctuationStrip = new Regex("[^a-z0-9-. ]+", RegexOptions.IgnoreCase);
            }
            return PunctuationStrip.Replace(input, string.Empty);
        }

        public static string AppendExtension(this string input, string extension)
        {
            // The input comes back unchanged if it or the extension is blank, or if the extension
            // has more than one dot. Otherwise dots and spaces are stripped and the rest is
            // lowercased, so "report" with ".CSV" or "csv" gives "report.csv".
            if (IsNullOrWhiteSpace(input) || IsNullOrWhiteSpace(extension) || Utilities.CharOccurances(extension, '.') > 1)
                return input;

            extension = extension.Replace(".", string.Empty).Replace(" ", string.Empty);
            return $"{input}.{extension.ToLower()}";
        }

        #endregion String Contexts

        #region Enumerable Contexts

        public static bool IsAny<T>(this IEnumerable<T> data) => data != null && data.Any();

        #endregion Enumerable Contexts

        #region Printing Extensions

        /// <summary>
        /// The first pass splits before an uppercase letter that is followed by a lowercase one, so
        /// "XMLFile" becomes "XML File". The second pass splits between a lowercase character and
        /// the next non-lowercase one, so "protocolName" becomes "protocol Name".
        /// </summary>
        public static string SplitCamelCase(this string input)
        {
            return Regex.Replace(
                Regex.Replace(
                    input,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2");
        }

        /// <summary>
        /// Each level of indentDepth adds four spaces, and values below 1 are raised to 1. Items
        /// are joined by newlines with no trailing newline, so ["a","b"] gives "    - a", a
        /// newline, then "    - b"; an empty list gives "".
        /// </summary>
        public static string ToDotPointList(this List<string> points, string character = "-", int indentDepth = 1)
        {
            string result = string.Empty;

            if (points.Count > 0)
            {
                // Set once a line has been written, so newlines go only between items.
                bool lineWritten = false;
                string indentCharacter = @"    ";
                string indent = string.Empty;

                indentDepth = indentDepth < 1 ? 1 : indentDepth;

                for (int i = 0; i < indentDepth; i++)
                {
                    indent += indentCharacter;
                }

                foreach (var point in points)
                {
                    if (lineWritten)
                        result += Environment.NewLine;

                    result += $"{indent}{character} {point}";
                    lineWritten = true;
                }
            }

            return result;
        }

        public static string ToValidDateTimeString(this DateTime dateTime)
        {
            // The default DateTime is replaced by the current time. Both branches use the current
            // culture's default format.
            if (dateTime == default)
                return DateTime.Now.ToString();

            return dateTime.ToString();
        }

        /// <summary>
        /// Removes square and angle brackets, so "[A]&lt;b&gt;" becomes "Ab".
        /// </summary>
        public static string RemoveInvalidProtocolNameCharacters(this string input) => Regex.Replace(input, "[[\\]<>]", string.Empty);

        /// <summary>
        /// Keeps only the first line, cuts it to maxLength, strips trailing dots and spaces, and
        /// adds "..." whenever the result differs from the input. Example: "Hello. World" with
        /// maxLength 6 cuts to "Hello.", which becomes "Hello...". A multi-line input always gets
        /// the ellipsis, even when its first line is short.
        /// </summary>
        public static string AsTrimmedNote(this string input, int maxLength = 10)
        {
            if (input.IsNullOrWhiteSpace()) return string.Empty;

            var words = input;

            if (input.HasLineBreaks())
            {
                var split = input.Split(new string[]
                {
                    "\r\n",
                    "\r",
                    "\n"
                }, StringSplitOptions.RemoveEmptyEntries);

                if (split.Length > 0)
                {
                    words = split[0];
                }
                else
                {
                    return "...";
                }
            }

            maxLength = words.Length < maxLength ? words.Length : maxLength;
            words = words.Substring(0, maxLength);

            if (input != words)
            {
                // Caps the trimming loop at 1000 removed characters.
                var loopEscapeCount = 1000;
                while (words.Length > 0
                    && (words.Substring(words.Length - 1) == "."
                    || words.Substring(words.Length - 1) == " ")
                    && loopEscapeCount > 0)
                {
                    words = words.Substring(0, words.Length - 1);
                    loopEscapeCount--;
                }

                return words + "...";
            }

            return input;
        }

        /// <summary>
        /// Splits on CRLF, CR or LF; more than one piece means at least one line break.
        /// </summary>
        public static bool HasLineBreaks(this string expression) => expression.Split(new string[]
            {
                "\r\n",
                "\r",
                "\n"
            }, StringSplitOptions.None).Length > 1;

        #endregion Printing Extensions

        #region Protocol Print Extensions

        /// <summary>
        /// A null or empty list gives an empty string; otherwise the protocol names are formatted
        /// by the string-list overload.
        /// </summary>
        public static string ToDotPointList(this List<ClientProtocolInformation> protocols, string character = "-", int indentDepth = 1)
        {
            if (protocols.IsNullOrEmpty()) return string.Empty;

            var result = new List<string>();

            foreach (var protocol in protocols)
            {
                result.Add(protocol.ProtocolName);
            }

            return result.ToDotPointList(character, indentDepth);
        }

        /// <summary>
        /// Same as the ClientProtocolInformation overload: a null or empty list gives "", and
        /// otherwise only names are listed.
        /// </summary>
        public static string ToDotPointList(this List<ProtocolInformation> protocols, string character = "-", int indentDepth = 1)
        {
            if (protocols.IsNullOrEmpty()) return string.Empty;

            var result = new List<string>();

            foreach (var protocol in protocols)
            {
                result.Add(protocol.ProtocolName);
            }

            return result.ToDotPointList(character, indentDepth);
        }

        /// <summary>
        /// A null list counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this List<T> collection) => collection is null || !collection.Any();

        #endregion Protocol Print Extensions
    }
}
