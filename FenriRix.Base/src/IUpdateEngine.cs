/*
 * Checks a web server for updates and downloads them. Initialize takes the server address;
 * GetUpdateMetadata and DownloadUpdate are asynchronous tasks, progress comes through
 * DownloadProgressUpdated and DownloadProgress, and WasCancelled and IsDownloadInProgress expose
 * download state.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Threading.Tasks;
using FenriRix.Base.Data;
using FenriRix.Base.UIHelperClasses;

namespace FenriRix.Base
{
    [InheritedExport]
    public interface IUpdateEngine
    {
        void Initialize(string webServerAddress);
        event EventHandler<DownloadProgressEventArgs> DownloadProgressUpdated;
        event EventHandler DownloadComplete;
        double DownloadProgress { get; }
        bool IsDownloadInProgress { get; }
        Task<IUpdateMetadata> GetUpdateMetadata(string user, UsageData usageData, bool useBetaVersion, CultureInfo culture, bool supressNotifications = false);
        Task<byte[]> DownloadUpdate(bool useBetaVersion);
        void CancelDownload();
        bool WasCancelled { get; }
    }
}
