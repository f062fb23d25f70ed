using System.IO;
using System.Windows.Forms;
using FenriRix.Base;

namespace FenriRix.Utilities
{
    public static class HelpProvider
    {
        /// <summary>
        /// Opens the help file, found in the help folder, at the given topic, or at its index when
        /// the topic is empty.
        /// </summary>
        public static void ShowHelpTopic(string topic, string helpFilePath)
        {
            string path = Path.Combine(Directories.GetAppHelpDirectoryPath(), helpFilePath);
            if (string.IsNullOrEmpty(topic))
            {
                Help.ShowHelpIndex(null, path);
            }
            else
            {
                Help.ShowHelp(null, path, HelpNavigator.Topic, topic);
            }
        }
    }
}
