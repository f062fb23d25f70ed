/*
 * Immutable event data telling whether an installer is valid and giving the path of its file.
 */
using System;

namespace FenriRix.Base.UIHelperClasses
{
    public class InstallUpdateEventArgs : EventArgs
    {
        public bool ValidInstaller { get; }

        public string InstallerFilePath { get; }

        public InstallUpdateEventArgs(bool validInstaller, string filePath)
        {
            ValidInstaller = validInstaller;
            InstallerFilePath = filePath;
        }
    }
}
