/*
 * Event data reporting download progress as a double and the download speed as a string; both are
 * writable after construction.
 */
using System;

namespace FenriRix.Base.UIHelperClasses
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs()
        {

        }

        public DownloadProgressEventArgs(double progressValue, string downloadSpeed)
        {
            ProgressValue = progressValue;
            DownloadSpeed = downloadSpeed;
        }

        public double ProgressValue { get; set; }

        public string DownloadSpeed { get; set; }
    }
}
