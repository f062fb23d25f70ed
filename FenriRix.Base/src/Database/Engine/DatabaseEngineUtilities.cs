/*
 * Finds database files and platform folder names on disk. GetAvailableDatabases walks a folder
 * tree depth-first through GetDirectoryDatabases, which passes each folder's SDF file paths to
 * GetDatabaseNames and merges the resulting base names into one shared set, so a name found in
 * several folders is reported once. GetAvailablePlatforms looks only at the folder's immediate
 * subdirectories and reads platform names from their names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Database.Engine
{
    public static class DatabaseEngineUtilities
    {

        public const string DATABASE_FILE_TYPE = ".SDF";

        #region Get Database Files

        public static IEnumerable<string> GetAvailableDatabases(string folderPath)
        {
            HashSet<string> databaseNames = new HashSet<string>();

            // A missing folder gives an empty result instead of an exception.
            if (Directory.Exists(folderPath))
                GetDirectoryDatabases(folderPath, databaseNames);

            return databaseNames;
        }

        private static void GetDirectoryDatabases(string folderPath, HashSet<string> databaseNames)
        {
            var databases = GetDatabaseNames(Directory.GetFiles(folderPath, "*.SDF"));

            foreach (var database in databases)
            {
                databaseNames.Add(database);
            }

            // Recursion reaches every nested level, and all levels add to the same set.
            foreach (string subDirectoryPath in Directory.GetDirectories(folderPath))
                GetDirectoryDatabases(subDirectoryPath, databaseNames);
        }

        public static IEnumerable<string> GetAvailablePlatforms(string driveModel, string folderPath)
        {
            var platforms = new List<string>();

            if (Directory.Exists(folderPath))
            {
                foreach (var platformDirectoryPath in Directory.GetDirectories(folderPath))
                {
                    // A folder named "GA700 DWEZ" splits into "GA700" and "DWEZ", so with
                    // driveModel "GA700" it adds "DWEZ". Only the second token is used, the model
                    // match is case-sensitive, and a name with no space never matches because
                    // Length must exceed 1.
                    var items = new DirectoryInfo(platformDirectoryPath).Name.Split(' ');

                    var firstItem = items.FirstOrDefault();

                    if (firstItem != null && firstItem == driveModel && items.Length > 1)
                    {
                        platforms.Add(items[1]);
                    }
                }
            }

            return platforms;
        }

        private static IEnumerable<string> GetDatabaseNames(IEnumerable<string> databasePaths)
        {
            List<string> dbNames = new List<string>();
            {
                foreach (var fullFilePath in databasePaths)
                {
                    // A path that fails to parse is logged and skipped, so the other names are
                    // still returned.
                    try
                    {
                        dbNames.Add(Path.GetFileNameWithoutExtension(fullFilePath));
                    }
                    catch (Exception ex)
                    {
                        RenvarelLib.Logging.EventLog.LogError("Error occurred parsing database file path {0}. Exception: {1}", fullFilePath, ex);
                    }
                }
            }
            return dbNames;
        }

        #endregion
    }
}
