/*
 * Builds the folder paths the application uses. They all sit under one root in the machine-wide
 * application data folder, made of a fixed company folder and the entry assembly's name, and each
 * path appends one subfolder to that root. The paths are only computed, and no folder is created.
 */
using System;
using System.IO;
using System.Reflection;

namespace FenriRix.Base
{
    public static class Directories
    {
        public static string GetAppDirectoryPath()
        {
            return
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Ixbeza",
                    Assembly.GetEntryAssembly().GetName().Name
                );
        }

        /// <summary>
        /// A caller may pass another root to place Data under it. Null falls back to the standard
        /// root.
        /// </summary>
        public static string GetAppDataDirectoryPath(string appDirectoryPath = null)
        {
            return Path.Combine(appDirectoryPath ?? GetAppDirectoryPath(), "Data");
        }

        public static string GetAppDriveModelsDirectoryPath()
        {
            return Path.Combine(GetAppDirectoryPath(), "DriveModels");
        }

        public static string GetAppHelpDirectoryPath()
        {
            return Path.Combine(GetAppDirectoryPath(), "HelpFiles");
        }

        public static string GetBlockImagesDirectoryPath()
        {
            return Path.Combine(GetAppDirectoryPath(), "Images");
        }

        public static string GetLogsDirectoryPath()
        {
            return Path.Combine(GetAppDirectoryPath(), "Logs");
        }

        public static string GetAppTempDirectoryPath()
        {
            return Path.Combine(GetAppDirectoryPath(), "Temp");
        }
    }
}
