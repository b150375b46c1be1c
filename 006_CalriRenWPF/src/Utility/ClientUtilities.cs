/*
 * Supplies static helpers for WPF views: builders that return new lists of text/value items for
 * selector controls (US states, wave shapes, polarities, currents), a lookup of a named entry in a
 * merged resource dictionary, parsing of duration text, Yes/No and custom-button message prompts
 * shown through the framework Controller, and two file-system helpers. No state is shared between
 * calls, and each list method builds a fresh list, so callers may change what they get back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Common;
using CalriRen.WPF.Properties;

namespace CalriRen.WPF.Utility
{
    /// <summary>
    /// Used to return collections of SelectListItems used with SingleSelector controls
    /// </summary>
    internal class ClientUtilities
    {
        /// <summary>
        /// Returns a List of SelectListItems containing the list of US States for the United States
        /// </summary>
        public static List<SelectListItem> GetStateList()
        {
            // Fifty-one entries, the fifty states plus the District of Columbia, in the order
            // written here, with the full name as Text and the two-letter postal code as Value.
            var states = new List<SelectListItem>
            {
                new SelectListItem {Text = "Alabama", Value = "AL"},
                new SelectListItem {Text = "Alaska", Value = "AK"},
                new SelectListItem {Text = "Arizona", Value = "AZ"},
                new SelectListItem {Text = "Arkansas", Value = "AR"},
                new SelectListItem {Text = "California", Value = "CA"},
                new SelectListItem {Text = "Colorado", Value = "CO"},
                new SelectListItem {Text = "Connecticut", Value = "CT"},
                new SelectListItem {Text = "District of Columbia", Value = "DC"},
                new SelectListItem {Text = "Delaware", Value = "DE"},
                new SelectListItem {Text = "Florida", Value = "FL"},
                new SelectListItem {Text = "Georgia", Value = "GA"},
                new SelectListItem {Text = "Hawaii", Value = "HI"},
                new SelectListItem {Text = "Idaho", Value = "ID"},
                new SelectListItem {Text = "Illinois", Value = "IL"},
                new SelectListItem {Text = "Indiana", Value = "IN"},
                new SelectListItem {Text = "Iowa", Value = "IA"},
                new SelectListItem {Text = "Kansas", Value = "KS"},
                new SelectListItem {Text = "Kentucky", Value = "KY"},
                new SelectListItem {Text = "Louisiana", Value = "LA"},
                new SelectListItem {Text = "Maine", Value = "ME"},
                new SelectListItem {Text = "Maryland", Value = "MD"},
                new SelectListItem {Text = "Massachusetts", Value = "MA"},
                new SelectListItem {Text = "Michigan", Value = "MI"},
                new SelectListItem {Text = "Minnesota", Value = "MN"},
                new SelectListItem {Text = "Mississippi", Value = "MS"},
                new SelectListItem {Text = "Missouri", Value = "MO"},
                new SelectListItem {Text = "Montana", Value = "MT"},
                new SelectListItem {Text = "Nebraska", Value = "NE"},
                new SelectListItem {Text = "Nevada", Value = "NV"},
                new SelectListItem {Text = "New Hampshire", Value = "NH"},
                new SelectListItem {Text = "New Jersey", Value = "NJ"},
                new SelectListItem {Text = "New Mexico", Value = "NM"},
                new SelectListItem {Text = "New York", Value = "NY"},
                new SelectListItem {Text = "North Carolina", Value = "NC"},
                new SelectListItem {Text = "North Dakota", Value = "ND"},
                new SelectListItem {Text = "Ohio", Value = "OH"},
                new SelectListItem {Text = "Oklahoma", Value = "OK"},
                new SelectListItem {Text = "Oregon", Value = "OR"},
                new SelectListItem {Text = "Pennsylvania", Value = "PA"},
                new SelectListItem {Text = "Rhode Island", Value = "RI"},
                new SelectListItem {Text = "South Carolina", Value = "SC"},
                new SelectListItem {Text = "South Dakota", Value = "SD"},
                new SelectListItem {Text = "Tennessee", Value = "TN"},
                new SelectListItem {Text = "Texas", Value = "TX"},
                new SelectListItem {Text = "Utah", Value = "UT"},
                new SelectListItem {Text = "Vermont", Value = "VT"},
                new SelectListItem {Text = "Virginia", Value = "VA"},
                new SelectListItem {Text = "Washington", Value = "WA"},
                new SelectListItem {Text = "West Virginia", Value = "WV"},
                new SelectListItem {Text = "Wisconsin", Value = "WI"},
                new SelectListItem {Text = "Wyoming", Value = "WY"}
            };
            return states;
        }

        public static List<SelectListItemInt> GetWaveShapeList()
        {
            List<SelectListItemInt> shapes = new List<SelectListItemInt>();
            // Enum.GetValues yields every WaveShape member ordered by underlying value. Each
            // member becomes one item whose Value is that number, so a selected Value maps back to
            // the member with a cast to WaveShape.
            foreach (WaveShape shape in Enum.GetValues(typeof(WaveShape)))
            {
                shapes.Add(new SelectListItemInt() { Text = shape.ToWaveshapeString(), Value = (int)shape });
            }
            return shapes;
        }

        public static List<SelectListItemInt> GetPolarityList()
        {
            List<SelectListItemInt> polarity= new List<SelectListItemInt>();
            // Follows the same pattern as the wave-shape list: one item per Polarity member, with
            // Value holding its integer so the selected value casts straight back to the enum.
            foreach (Polarity p in Enum.GetValues(typeof(Polarity)))
            {
                polarity.Add(new SelectListItemInt() { Text = p.ToPolarityString(), Value = (int)p });
            }
            return polarity;
        }

        public static List<SelectListItemInt> GetCurrents()
        {
            List<SelectListItemInt> currents= new List<SelectListItemInt>();

            // Steps of ten from 20 to 670 inclusive. i runs from 2 to 67, which gives 66 items;
            // for i = 5 the item is Value 50 with Text "50", so Text always matches Value.
            for (int i = 2; i <= 67; i++)
	        {
                int current = i * 10;
                currents.Add(new SelectListItemInt() { Value = current, Text = current.ToString() });
	        }
            return currents;
        }

        /// <summary>
        /// Gets a hex value from an object that is in a collection of ResourceDictionaries
        /// </summary>
        /// <param name="dictionary">Collection to search</param>
        /// <param name="fileName">File that the object is from</param>
        /// <param name="valueName">Target object name</param>
        public static string GetResourceColorValue(Collection<ResourceDictionary> dictionary, string fileName, string valueName)
        {
            // A null or empty collection returns an empty string at once, the same result as a
            // miss.
            if (dictionary == null || dictionary.Count < 1)
                return string.Empty;

            foreach (var resDictionary in dictionary)
            {
                foreach (var mergedDictionary in resDictionary.MergedDictionaries)
                {
                    // Only merged dictionaries whose Source text equals fileName exactly are
                    // searched; a difference in case or path form counts as no match.
                    if (mergedDictionary.Source?.OriginalString != fileName)
                        continue;

                    int index = -1;
                    bool found = false;
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var keyName in mergedDictionary.Keys)
                    {
                        // index counts keys up to the match, recording the key's position in the
                        // order Keys enumerates.
                        index++;
                        if (keyName.ToString() == valueName)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        continue;
                    List<string> list = new List<string>();
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (var val in mergedDictionary.Values)
                    {
                        // Values are gathered as text and the one at the key's position is
                        // returned, so the pairing relies on Values enumerating in the same order
                        // as Keys. The first matching dictionary ends the whole search.
                        list.Add(val.ToString());
                    }
                    if (list.Count > 0)
                        return list[index];
                    
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts a usage duration string value into an int
        /// </summary>
        /// <param name="value">String to convert</param>
        public static int UsageDurationToInt(string value)
        {
            // Null, empty or blank text counts as zero.
            if (value.IsNullOrWhiteSpace())
                return 0;

            // After lowercasing, every 'm' and 'h' is removed and the rest is parsed: "90m" and
            // "90M" give 90, and "2h" gives 2. Text that is not a plain integer after stripping,
            // such as "1h 30m" becoming "1 30", makes Convert.ToInt32 throw FormatException.
            return Convert.ToInt32(value.ToLower().Replace("m", string.Empty).Replace("h", string.Empty));
        }

        /// <summary>
        /// Prompts the user with a simple Yes / No response prompt
        /// </summary>
        /// <param name="message">Message displayed to user</param>
        /// <param name="caption">Title displayed at top of form</param>
        /// <returns>True = YES, False = No</returns>
        public static bool SimpleMessagePrompt(string message, string caption = "")
        {
            // reply starts false and is set only inside the response callback, so the returned
            // value reflects the user's answer only if Controller.Message has run that callback
            // before it returns.
            bool reply = false;
            Controller.Message(message, caption.IsNullOrWhiteSpace() ? "Message" : caption, MessageBoxButtons.YesNo, MessageBoxImages.Information, response:delegate (CODE.Framework.Wpf.Mvvm.MessageBoxResult result)
                 {
                     // Any result other than Yes gives false.
                     if (result.ModelMessageBox.Result == MessageBoxResults.Yes)
                     {
                         reply = true;
                     }
                     else
                     {
                         reply = false;
                     }
                 });
            return reply;
        }

        /// <summary>
        /// Prompts the user with a list of provided responses
        /// </summary>
        /// <param name="message">Message displayed to user</param>
        /// <param name="caption">Title displayed at top of form</param>
        /// <param name="actions">Array of possible responses</param>
        public static string CustomMessagePrompt(string message, string caption = "", params string[] actions)
        {
            List<IViewAction> actionsToUse = new List<IViewAction>();
            string reply = String.Empty;

            // Builds one view action per supplied label, in the order given; a call with no labels
            // builds no buttons, and an explicit null array throws at actions.Length.
            for (int i = 0; i < actions.Length; i++)
            {
                string action = actions[i];
                // A for loop shares a single i across all iterations, so without these
                // per-iteration copies every button's lambda would see the final value of the
                // loop.
                int index = i;

                MessageBoxViewAction buttonAction = new MessageBoxViewAction(action, false, (a, o) =>
                {
                    var viewAction = a as MessageBoxViewAction;
                    if (viewAction != null)
                    {
                        reply = action;
                        // The first button reports Yes, the last reports Cancel and any in between
                        // report None; the labels "Save", "Discard", "Cancel" give Yes, None,
                        // Cancel. A single label is both first and last and gets Yes, because that
                        // test comes first.
                        viewAction.Model.Result = index == 0 ? MessageBoxResults.Yes : index == actions.Length - 1 ? MessageBoxResults.Cancel : MessageBoxResults.None;
                        Controller.CloseViewForModel(viewAction.Model);
                    }
                });
                actionsToUse.Add(buttonAction);
            }

            // The buttons come from actionsToUse, and the callback fills reply only when no button
            // handler has already set it.
            Controller.Message(message, caption.IsNullOrWhiteSpace() ? "Message" : caption, MessageBoxButtons.OK, MessageBoxImages.Information, response: delegate (CODE.Framework.Wpf.Mvvm.MessageBoxResult result)
                  {
                      if (string.IsNullOrWhiteSpace(reply))
                      {
                          reply = "Cancel"; // If the user escapes out, the default "Cancel" result is "Cancel"
                      }
                  }, viewActions: actionsToUse);
            return reply;
        }

        /// <summary>
        /// Check if the provided path is an open share on another machine
        /// </summary>
        /// <param name="path">the path that will be checked to see if there is an open share</param>
        /// <returns>True or False if the selected path is an open share</returns>
        public static bool IsNetworkPath(string path)
        {
            // Blank input is treated as not a network path.
            if (String.IsNullOrWhiteSpace(path))
                return false;
            // A leading slash or backslash counts as network without touching the file system.
            // This covers UNC paths such as \\server\share, and also any path that starts with a
            // backslash, such as \folder.
            if (path.StartsWith("/") || path.StartsWith("\\"))
                return true;
            // For a drive-letter path, the root (for example "C:\") goes to DriveInfo, and the
            // answer is whether Windows reports that drive as a network drive. A relative path has
            // an empty root, and the DriveInfo constructor throws ArgumentException for it.
            string root = Path.GetPathRoot(path);
            DriveInfo rootInfo = new DriveInfo(root);
            return rootInfo.DriveType == DriveType.Network;
        }

        /// <summary>
        /// Open the provided folder path in the Windows file explorer
        /// </summary>
        /// <param name="folderPath">Path to be opened</param>
        public static void OpenFolderInFileExplorer(string folderPath)
        {
            try
            {
                // Blank paths do nothing. Any exception from starting explorer.exe is caught and
                // discarded, so the caller gets no signal that the folder did not open.
                if (!String.IsNullOrWhiteSpace(folderPath))
                {
                    System.Diagnostics.Process.Start("explorer.exe", folderPath);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
