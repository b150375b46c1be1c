using System;
using System.Collections.Generic;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Clients;

namespace CalriRen.WPF.Utility
{
    /// <summary>
    /// These helpers total and format protocol run times, and HourMinuteFormat treats the totals as
    /// minutes.
    /// </summary>
    public static class ProtocolUtilities
    {
        /// <summary>
        /// Converts a list of protocols to a list style list used in text editors separated by line breaks.
        /// </summary>
        /// <param name="protocols">List of objects to make a list of</param>
        /// <param name="character">The character to use in the list</param>
        /// <param name="indentDepth">The depth of the tabs used to line up the character and the text on the left margin of the text column.</param>
        public static String ToDotPointList(this List<ClientProtocolViewModel> protocols, string character = "-", int indentDepth = 1)
        {
            if (protocols == null || protocols.Count == 0)
                return String.Empty;

            List<string> list = new List<string>();

            foreach(ClientProtocolViewModel protocol in protocols)
            {
                list.Add(protocol.ProtocolName);
            }

            return list.ToDotPointList(character, indentDepth);
        }

        public static int GetProtocolDuration(ClientProtocolViewModel protocol)
        {
            if (protocol == null || protocol.Frequencies == null || protocol.Frequencies.Count < 1)
                return 0;

            int duration = 0;
            foreach (var frequencyPair in protocol.Frequencies)
            {
                duration += frequencyPair.Duration;
            }

            return duration;
        }

        public static string GetProtocolsDuration(List<ClientProtocolViewModel> protocols)
        {
            // Null protocols and null frequency lists are skipped, and no protocols at all gives
            // "0m".
            if (protocols == null || protocols.Count < 1)
                return HourMinuteFormat(0);

            // Add all non trimmed durations together and return a total in a nicely formatted time span string
            int duration = 0;
            foreach (ClientProtocolViewModel protocol in protocols)
            {
                if (protocol != null)
                {
                    // Add all frequency durations together for the chip duration
                    if (protocol.Frequencies != null && protocol.Frequencies.Count > 0)
                    {
                        foreach (ClientProtocolFrequencyPairViewModel frequencyPair in protocol.Frequencies)
                        {
                            duration += frequencyPair.Duration;
                        }
                    }
                }
            }

            return HourMinuteFormat(duration);
        }

        /// <summary>
        /// Returns a string built from the specified duration as a mixure of hours and minutes
        /// </summary>
        /// <param name="duration">Duration to convert to string</param>
        public static string HourMinuteFormat(float duration)
        {
            // A whole day or more adds days: 45 gives "45m", 150 gives "2h 30m" and 1500 gives "1d
            // 1h 0m". Seconds are dropped, so 0.5 gives "0m".
            TimeSpan ts = TimeSpan.FromMinutes(duration);

            return ts.Days > 0 ? DayHourMinuteFormat(ts) : ts.Hours > 0 ? String.Format("{0}h {1}m", ts.Hours, ts.Minutes) : MinuteFormat(ts);
        }

        /// <summary>
        /// Only the minutes component (0–59) is shown, so 90 gives "30m".
        /// </summary>
        public static string MinuteFormat(float duration)
        {
            TimeSpan ts = TimeSpan.FromMinutes(duration);
            return String.Format("{0}m", ts.Minutes);
        }

        public static string MinuteFormat(TimeSpan ts)
        {
            return String.Format("{0}m", ts.Minutes);
        }

        public static string DayHourMinuteFormat(TimeSpan ts)
        {
            return String.Format("{0}d {1}h {2}m", ts.Days, ts.Hours, ts.Minutes);
        }
    }
}
