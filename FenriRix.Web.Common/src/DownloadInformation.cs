/*
 * Holds a downloadable file's name and URL, plus an installer path that the constructor leaves
 * unset for later assignment.
 */
namespace FenriRix.Web.Common
{
    public class DownloadInformation
    {
        public DownloadInformation(string fileName = null, string downloadUrl = null)
        {
            FileName = fileName;
            DownloadUrl = downloadUrl;
        }

        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
        public string TempInstallerPath { get; set; }
    }
}
