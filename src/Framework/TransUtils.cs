/*
 * Unpacks a zip archive into a folder, creating the folders it needs and overwriting existing
 * files. Any exception is logged and turned into a false result instead of being thrown.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Framework
{
    /// <summary>
    /// Resource package helpers.
    /// </summary>
    public static class TransUtils
    {
        /// <summary>
        /// Extracts every entry of the zip into outDir, replacing existing files. False on any
        /// failure.
        /// </summary>
        public static bool DecompressZip(string zipFile, string outDir)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string path = Path.Combine(outDir, entry.FullName);
                        // An empty Name marks a directory entry, whose full name ends in a slash,
                        // so only the folder is made.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        // Parent folders are made for every file as well, since a zip need not
                        // list a directory entry before its files.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Files extracted before the failure stay in outDir.
                Extension.Logger.LogError("DecompressZip " + zipFile + ": " + e.Message);
                return false;
            }
        }
    }
}
