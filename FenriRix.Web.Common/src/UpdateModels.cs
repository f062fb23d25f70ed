/*
 * Models the data of an update check: a request carrying the caller's version, user, culture and
 * GUID, and a reply saying whether a newer version exists.
 */
using System;

namespace FenriRix.Web.Common
{
    /// <summary>
    /// Being a struct, an instance is copied on assignment, so setting a property on a copy leaves
    /// the original unchanged.
    /// </summary>
    public struct UpdateRequest
    {
        public UpdateRequest(string currentVersion, int userId, string cultureName, Guid guid)
        {
            CurrentVersion = currentVersion;
            UserId = userId;
            CultureName = cultureName;
            Guid = guid;
        }

        public string CurrentVersion { get; set; }
        public int UserId { get; set; }
        public string CultureName { get; set; }
        public Guid Guid { get; set; }
    }

    public class UpdateInformation
    {
        /// <summary>
        /// The default arguments describe "no update": false, with a null version and changelog.
        /// </summary>
        public UpdateInformation(bool isUpdateAvailable = false, string latestVersion = null, string changeLog = null)
        {
            IsUpdateAvailable = isUpdateAvailable;
            LatestVersion = latestVersion;
            ChangeLog = changeLog;
        }

        public bool IsUpdateAvailable { get; set; }
        public string LatestVersion { get; set; }
        public string ChangeLog { get; set; }
    }
}
