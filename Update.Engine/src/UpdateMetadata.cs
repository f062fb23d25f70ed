/*
 * Holds the combined result of an update check and a download lookup, as GetUpdateMetadata builds
 * it, along with the time it was retrieved.
 */
using System;
using FenriRix.Base.Data;

namespace Update.Engine
{
    public class UpdateMetadata : IUpdateMetadata
    {
        public DateTime Retrieved { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public string LatestVersion { get; set; }
        public string ChangeLog { get; set; }
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
        public string TempInstallerPath { get; set; }
    }
}
