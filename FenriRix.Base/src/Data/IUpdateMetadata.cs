using System;

namespace FenriRix.Base.Data
{
    /// <summary>
    /// Retrieved records when this metadata was fetched.
    /// </summary>
    public interface IUpdateMetadata
    {
        DateTime Retrieved { get; set; }
        /// <summary>
        /// FileName, DownloadUrl and TempInstallerPath matter only when this is true.
        /// </summary>
        bool IsUpdateAvailable { get; set; }
        string LatestVersion { get; set; }
        string ChangeLog { get; set; }

        /// <summary>
        /// Name of the update file.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Download URL for the update file.
        /// </summary>
        string DownloadUrl { get; set; }

        /// <summary>
        /// Path where update file will be stored locally.
        /// </summary>
        string TempInstallerPath { get; set; }
    }
}
