/*
 * Checks a web server for a newer version of the entry application, looks up where its installer
 * lives, and downloads it to a temp folder with progress reporting. All server calls go through
 * QueryWebServer, which posts JSON with a key header and turns any failure into a default result.
 * Initialize must run first to set the server address and hook the WebClient events.
 * GetDownloadInformation must run before DownloadUpdate, because it stores the downloadInfo that
 * DownloadUpdate reads. Listeners learn of progress and completion through the
 * DownloadProgressUpdated and DownloadComplete events.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Globalization;

using RenvarelLib.Logging;

using Newtonsoft.Json;

using FenriRix.Base;
using FenriRix.Base.UIHelperClasses;
using FenriRix.Web.Common;
using FenriRix.Base.Data;

namespace Update.Engine
{
    public class UpdateEngine : IUpdateEngine
    {
        // FenriRixASD key for the Update Web Server
        private const string DWEZ_KEY       = "{DWEZ-KEY-PLACEHOLDER}";
        private const string DWEZ_BETA_KEY  = "{DWEZ-BETA-KEY-PLACEHOLDER}";  

        /// <summary>
        /// One HttpClient is shared by every server query; a request that runs past 90 seconds is
        /// cancelled and lands in the timeout branch of QueryWebServer.
        /// </summary>
        private readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };

        // WebClient Instance
        private readonly WebClient _Client = new WebClient { Proxy = null };

        /// <summary>
        /// Percentage from 0 to 100 as reported by the WebClient; it is reset to 0 when the
        /// download completes.
        /// </summary>
        private double _DownloadProgress;
        public bool    IsDownloadInProgress
        {
            // True only strictly between 0 and 100, so both the idle value 0 and a finished 100
            // count as not in progress.
            get { return 0d < _DownloadProgress && _DownloadProgress < 100d; }
        }
        public double DownloadProgress
        {
            get   { return _DownloadProgress;  }
            set 
            {
                _DownloadProgress = value;
                // Every assignment raises DownloadProgressUpdated, which carries the latest speed
                // text along with the new percentage.
                DownloadProgressUpdated?.Invoke(this, new DownloadProgressEventArgs(_DownloadProgress, _DownloadSpeed));
            }
        }
  

        private string _DownloadSpeed;
        public  string  DownloadSpeed
        {
            get   { return _DownloadSpeed;  }
            // Unlike DownloadProgress, setting this raises no event; listeners receive the text
            // with the next progress change.
            set   { _DownloadSpeed = value; }
        }

        /// <summary>
        /// default(DateTime) marks that no progress callback has arrived yet in the current
        /// download.
        /// </summary>
        private DateTime DownloadStartTime { get; set; }

        public  bool UpdateReadyForInstall { get; private set; }
        public  Uri  ServerAddress         { get; private set; }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressUpdated;
        public event EventHandler                            DownloadComplete;


        /// <summary>
        /// Sets the client's security protocol to support some modern encryption methods.
        /// -- Update server should support TLS 1.2
        /// </summary>
        private void SetSecurityProtocol()
        {
            // This is a static, process-wide setting, and QueryWebServer assigns it again before
            // every query.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }


        public void Initialize(string webServerAddress)
        {
            // Throws if the address is not a valid absolute URI; QueryWebServer resolves route
            // strings against this address.
            ServerAddress = new Uri(webServerAddress);

            // Calling Initialize more than once subscribes the handlers again, so each callback
            // would then run once per call.
            _Client.DownloadFileCompleted    += DownloadCompleteCallback;
            _Client.DownloadProgressChanged  += DownloadProgressCallback;
        }


        public async Task<UpdateInformation> CheckForUpdate(string user, UsageData usageData, bool useBetaVersion, CultureInfo culture = null, bool supressNotifications = false)
        {
            // Validate Customer number
            if (! int.TryParse(user, out int cust))
            {
                throw new ArgumentException("Invalid user argument", nameof(user));
            }

            // With no culture given, the name of the current thread's culture is sent.
            culture = culture ?? CultureInfo.CurrentCulture;

            // Check the FenriRix Update Service
            var updateRequest = new UpdateRequest(Assembly.GetEntryAssembly().GetName().Version.ToString(), cust, culture.Name, usageData.ApplicationGuid);
            
            // query the webserver
            return await QueryWebServer<UpdateInformation>(updateRequest, HttpMethod.Post, UpdateRoutes.CHECK_FOR_UPDATE, useBetaVersion, supressNotifications).ConfigureAwait(false);
        }


        public async Task<DownloadInformation> GetDownloadInformation(string user, Guid applicationGuid, bool useBetaVersion = false)
        {
            // Validate Customer number
            if (! int.TryParse(user, out int cust))
            {
                throw new ArgumentException("Invalid user argument", nameof(user));
            }

            // use the web server assigned file name
            this.downloadInfo = await QueryWebServer<DownloadInformation>(null, HttpMethod.Post, $"{UpdateRoutes.GET_DOWNLOAD_INFORMATION}/{cust}/{applicationGuid}", useBetaVersion).ConfigureAwait(false);

            // A failed query stores null in downloadInfo, so a later DownloadUpdate fails inside
            // its try block and returns null.
            if (this.downloadInfo != null)
            {
                // Only the file-name part of the server's name is kept and placed under the app
                // temp directory, so "dir/setup.exe" becomes tempdir/setup.exe.
                this.downloadInfo.TempInstallerPath = Path.Combine(Directories.GetAppTempDirectoryPath(), Path.GetFileName(this.downloadInfo?.FileName ?? string.Empty));
            }

            return this.downloadInfo;
        }


        public async Task<IUpdateMetadata> GetUpdateMetadata(string user, UsageData usageData, bool useBetaVersion, CultureInfo culture = null, bool supressNotifications = false)
        {
            // A null result from a failed query ends the method before the second request is made.
            var updateInfo = await CheckForUpdate(user, usageData, useBetaVersion, culture, supressNotifications);

            if (updateInfo == null)
            {
                return null;
            }

            // This call also overwrites the stored downloadInfo, so the method prepares
            // DownloadUpdate as well.
            var downloadInfo = await GetDownloadInformation(user, usageData.ApplicationGuid, useBetaVersion);

            // If the second query fails, the download fields stay null while the update fields are
            // still filled.
            return new UpdateMetadata
            {
                Retrieved         = DateTime.Now,
                IsUpdateAvailable = updateInfo.IsUpdateAvailable,
                LatestVersion     = updateInfo.LatestVersion,
                ChangeLog         = updateInfo.ChangeLog,
                FileName          = downloadInfo?.FileName,
                DownloadUrl       = downloadInfo?.DownloadUrl,
                TempInstallerPath = downloadInfo?.TempInstallerPath
            };
        }


        /// <summary>
        /// GetDownloadInformation sets this, and DownloadUpdate reads its path and URL from it.
        /// </summary>
        private DownloadInformation downloadInfo;

        public async Task<byte[]> DownloadUpdate(bool useBetaVersion)
        {
            try
            {
                // The destination path is stored in downloadInfo after calling GetDownloadInformation
                // Make sure the destination folder exists
                string directory = Path.GetDirectoryName(downloadInfo.TempInstallerPath);
                // GetDirectoryName returns null for a root path, and in that case the create step
                // is skipped.
                if (directory != null)
                {
                    Directory.CreateDirectory(directory);
                }

                // This call is to retrieve the MD5 hash (as FileUtilities.VerifyInstaller computes it) for the latest installer from the webserver
                // This hash will be used to verify that we get a good download
                byte[] installerHash = await QueryWebServer<byte[]>(null, HttpMethod.Post, UpdateRoutes.VERIFY_DOWNLOAD, useBetaVersion).ConfigureAwait(false);

                // Reinitialize stat data upon download request
                WasCancelled        = false;
                // Clearing the start time makes the first progress callback restart the speed
                // clock for this download.
                DownloadStartTime   = default(DateTime);
                DownloadSpeed       = string.Empty;

                //-------- download the file -------//
                Uri uri = new Uri(downloadInfo.DownloadUrl);
                // A cancelled or failed download returns null, either through the WasCancelled
                // check or through the catch block.
                await _Client.DownloadFileTaskAsync(uri, downloadInfo.TempInstallerPath);

                return WasCancelled ? null : installerHash;
            }
            catch(Exception err)
            {
                // Any error, including a missing downloadInfo or a bad URL, is logged and reported
                // as null rather than thrown.
                EventLog.LogError("An error occurred while downloading update: {0}", err);
                return null;
            }
        }


        private async Task<T> QueryWebServer<T>(object data, HttpMethod method, string route, bool useBetaVersion, bool supressNotifications = false)
        {
            SetSecurityProtocol();
            // With data null, the request body is the JSON text null.
            string json = JsonConvert.SerializeObject(data);

            using (var request = new HttpRequestMessage(method, new Uri(ServerAddress, route)))
            {
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // The beta flag changes only which key header value is sent; the route stays the
                // same.
                request.Headers.Add("dwez-key", useBetaVersion ? DWEZ_BETA_KEY : DWEZ_KEY);

                try
                {
                    using (HttpResponseMessage response = await HttpClient.SendAsync(request).ConfigureAwait(false))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // Json.NET parses the body straight into T; for byte[] it expects a
                            // base64 string.
                            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                        else
                        {
                            // Request has failed
                            DownloadComplete?.Invoke(this, null);
                            // A non-success status also raises DownloadComplete, so download
                            // listeners hear of failed queries too, and then default(T) is
                            // returned.
                            EventLog.LogWarn($"Web request failed with response: {response.StatusCode}");
                        }
                    }
                }
                catch(TaskCanceledException)
                {
                    // An HttpClient timeout surfaces as TaskCanceledException; this branch
                    // notifies and logs even when notifications are suppressed.
                    DownloadComplete?.Invoke(this, null);
                    EventLog.LogWarn("Connection to web server timed out");
                }
                catch(Exception error)
                {
                    // supressNotifications silences only this general branch; timeouts and bad
                    // status codes still raise DownloadComplete.
                    if(supressNotifications == false)
                    {
                        DownloadComplete?.Invoke(this, null);
                        EventLog.LogWarn($"Unable to connect to web server: {error}");
                    }
                }
            }

            // Every failure path reaches this line, so callers get null for reference types such
            // as byte[].
            return default(T);
        }


        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Setting the property fires the progress event before the speed text below is
            // recomputed, so each event carries the previous speed.
            DownloadProgress = e.ProgressPercentage;

            // Initialize & don't bother with statistics
            if (DownloadStartTime == default(DateTime))
            {
                DownloadStartTime = DateTime.Now;
            }
            else
            {
                var timeSpan = DateTime.Now - DownloadStartTime;

                // Update after an interval of time
                if (1d < timeSpan.TotalSeconds)
                {
                    // Dividing by 1000 twice gives decimal megabytes, so 2,500,000 bytes shows as
                    // 2.5.
                    var val      = e.BytesReceived / 1000d / 1000d;
                    var total    = e.TotalBytesToReceive / 1000d / 1000d;
                    var progress = $"{val.ToString("N1")} of {total.ToString("N1")} MB";

                    // Update stats
                    DownloadSpeed = $"Progress: {progress} | Speed: {(e.BytesReceived / (long)timeSpan.TotalSeconds / 1000d).ToString("N2")} KBps";
                }
            }
        }


        private void DownloadCompleteCallback(object sender, AsyncCompletedEventArgs e)
        {
            // Runs on success, error and cancellation alike; resetting to 0 makes
            // IsDownloadInProgress false and raises one last progress event.
            DownloadProgress = 0;
            DownloadComplete?.Invoke(this, null);
        }


        /// <summary>
        /// Reset to false at the start of each DownloadUpdate.
        /// </summary>
        public bool WasCancelled { get; private set; }


        public void CancelDownload()
        {
            if (_Client != null)
            {       
                // The flag is set before CancelAsync, so it is already true when DownloadUpdate
                // checks it after the download task ends.
                WasCancelled = true;
                _Client.CancelAsync();
            }
        }
    }
}
