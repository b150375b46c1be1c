using System;
using System.Linq;
using Microsoft.Win32;

namespace CalriRen.WPF
{
    /// <summary>
    /// One entry of a file dialog filter: a name and the extensions it shows.
    /// </summary>
    public class Filter
    {
        public string FileName { get; set; }
        public string[] Extension { get; set; }
    }

    /// <summary>
    /// Builds file dialog filter strings.
    /// </summary>
    public static class FileFilterX
    {
        /// <summary>
        /// Joins the filters in the given order (so FilterIndex 1 is the first one), e.g.
        /// "CalriRen Protocol (*.ccprot)|*.ccprot"; includeAll adds "All Files (*.*)|*.*" last.
        /// </summary>
        public static string FileFilterBuilder(bool includeAll, Filter[] filters)
        {
            var parts = filters.Select(f =>
            {
                var patterns = string.Join(";", f.Extension.Select(e => "*." + e));
                return $"{f.FileName} ({patterns})|{patterns}";
            }).ToList();
            if (includeAll) parts.Add("All Files (*.*)|*.*");
            return string.Join("|", parts);
        }
    }

    /// <summary>
    /// Open-file and select-folder dialogs returning the chosen path (empty when cancelled).
    /// </summary>
    public static class FileSelectX
    {
        public static bool OpenDialog(string title, string filter, string defaultExt, Environment.SpecialFolder initialFolder, out string filePath)
        {
            return OpenDialog(title, filter, defaultExt, Environment.GetFolderPath(initialFolder), out filePath);
        }

        public static bool OpenDialog(string title, string filter, string defaultExt, string initialDirectory, out string filePath)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                DefaultExt = defaultExt,
                InitialDirectory = initialDirectory,
                Multiselect = false,
            };
            var result = dialog.ShowDialog() == true;
            filePath = result ? dialog.FileName : string.Empty;
            return result;
        }

        /// <summary>
        /// Asks for the folder to save into.
        /// </summary>
        public static bool SaveDialog(out string folderPath)
        {
            return SaveDialog("Select a folder location...", Environment.SpecialFolder.Desktop, out folderPath);
        }

        public static bool SaveDialog(string title, Environment.SpecialFolder initialFolder, out string folderPath)
        {
            var dialog = new OpenFolderDialog
            {
                Title = title,
                InitialDirectory = Environment.GetFolderPath(initialFolder),
            };
            var result = dialog.ShowDialog() == true;
            folderPath = result ? dialog.FolderName : string.Empty;
            return result;
        }
    }
}
