/*
 * Provides helpers that test and create directories, clear an output file path before writing, and
 * read a whole text file. Reading reports failure as a message instead of an exception.
 * ReadFileContents relies on CanReadFile, which relies on IsFileLocked. MakeFilePathwayAvailable
 * relies on MakeDirectoryPathwayAvailable, which relies on CheckDirectoryPathAvailable. The
 * directory helpers throw on blank input and on any path with an extension, so a folder name
 * containing a dot, such as "logs.v2", is refused as a file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CODE.Framework.Core.Utilities;

namespace CalriRen.Services.Implementation
{
    public static class FileUtilities
    {
        #region Public Methods

        public static bool CheckDirectoryPathAvailable(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) throw new Exception("Provided failpath was NULL or WhiteSpace.");

            if (Path.GetExtension(directoryPath) != string.Empty) throw new Exception("Provided path was a File path.");

            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// Creates the parent folder, then deletes an existing file unless it is locked. The result
        /// is true only when the folder exists and no file is left at the path, so a locked file
        /// yields false rather than an exception.
        /// </summary>
        public static bool MakeFilePathwayAvailable(this string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new Exception("Provided failpath was NULL or WhiteSpace.");

            var pathAvailable = MakeDirectoryPathwayAvailable(Path.GetDirectoryName(Path.GetFullPath(filePath)));

            if (File.Exists(filePath) && !IsFileLocked(new FileInfo(filePath)))
            {
                File.Delete(filePath);
            }

            return pathAvailable && !File.Exists(filePath);
        }

        /// <summary>
        /// Probes by opening the file for reading with FileShare.None, which fails while any other
        /// handle is open. A missing file throws FileNotFoundException, itself an IOException, and
        /// so also reports true; that is why callers check Exists first.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }

            return false;
        }

        public static bool MakeDirectoryPathwayAvailable(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) throw new Exception("Directory Path was NULL or WhiteSpace.");

            if (Path.GetExtension(directoryPath) != string.Empty) throw new Exception("Provided path was a File path.");

            if (!CheckDirectoryPathAvailable(directoryPath))
            {

                Directory.CreateDirectory(directoryPath);

            }

            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// Returns true only for an existing file that IsFileLocked can open exclusively. Otherwise
        /// error holds one of three user-facing messages, for a blank path, a locked file or a
        /// missing file.
        /// </summary>
        public static bool CanReadFile(string filePath, out string error)
        {
            var wasReadable = false;
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                error = "Provided file did not exist.";
            }
            else
            {
                var file = new FileInfo(filePath);
                if (file != null && file.Exists)
                {
                    if (FileUtilities.IsFileLocked(file))
                    {
                        error = "Provided file is currently being used by another program. Close that, and try again.";
                    }
                    else
                    {
                        error = string.Empty;
                        wasReadable = true;
                    }
                }
                else
                {
                    error = "Unable to read provided file.";
                }
            }

            return wasReadable;
        }

        /// <summary>
        /// When this returns false, output stays empty and error holds the CanReadFile message or a
        /// generic read failure. Exceptions from the read are logged, not rethrown.
        /// </summary>
        public static bool ReadFileContents(string filePath, out string error, out string output)
        {
            var result = false;
            output = string.Empty;
            error = string.Empty;
            if (CanReadFile(filePath, out error))
            {
                try
                {
                    output = File.ReadAllText(filePath);
                    error = string.Empty;
                    result = true;
                }
                catch (Exception x)
                {
                    LoggingMediator.Log($"\r\nException in File Read. Stack Trace:\r\n{x}", LogEventType.Information);
                    error = "Unable to read provided file.";
                }
            }

            return result;
        }
        #endregion
    }
}
