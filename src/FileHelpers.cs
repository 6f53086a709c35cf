/*
 * Searches a directory for files matching a pattern and keeps only those whose extension equals
 * one of two configured extensions. The path overload wraps the DirectoryInfo overload and returns
 * full paths instead of FileInfo objects. Any exception thrown by the search is caught and
 * discarded, so an unreadable or missing directory yields an empty array instead of an error.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace MigrationLib
{
    class FileHelpers
    {
        internal static string[] SafeGetFiles(string in_directory, string in_searchPattern, SearchOption in_searchOption)
        {
            FileInfo[] fileInfos = SafeGetFiles(new DirectoryInfo(in_directory), in_searchPattern, in_searchOption);

            List<string> filePaths = new List<string>(fileInfos.Length);

            foreach (FileInfo fileInfo in fileInfos)
                filePaths.Add(fileInfo.FullName);

            return filePaths.ToArray();
        }

        internal static FileInfo[] SafeGetFiles(DirectoryInfo in_directoryInfo, string in_searchPattern, SearchOption in_searchOption)
        {
            List<FileInfo> files = new List<FileInfo>();

            try
            {
                foreach (FileInfo fileInfo in in_directoryInfo.GetFiles(in_searchPattern, in_searchOption))
                {
                    // Plain string equality is ordinal and case-sensitive, so an extension that
                    // differs from the setting only in letter case is skipped.
                    if (   fileInfo.Extension == Properties.Settings.Default.WorkUnitFileExtension
                        || fileInfo.Extension == Properties.Settings.Default.UserProjectSettingsFileExtension)
                    files.Add(fileInfo);
                }
            }
            catch (Exception)
            {
            }

            return files.ToArray();
        }
    }
}
