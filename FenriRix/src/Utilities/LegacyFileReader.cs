using RenvarelLib.Logging;
using FenriRix.Utilities.LegacyFileFormat;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using FenriRix.Models;
using FenriRix.Base;

namespace FenriRix.Utilities
{
    /// <summary>
    /// Loads legacy project files.
    /// </summary>
    public class LegacyFileReader
    {
        private string fileName;
        private MfcArchiveReader reader;
        private int version;
        private string user;
        private string driveType;
        private int userSoftwareId;
        private string author;
        private string company;
        private string machine;
        private string function;
        private string comments;
        private int nTimestampHiword;
        private int nTimestampLoword;
        private int nDWEZProjectUniqueID;
        private int nTypeAndCompileVersion;
        private int nUserAssignedProjectID;
        private List<int> blocksUsed = new List<int>();
        private List<PageBase> pages = new List<PageBase>();
        private Dictionary<string, int> parameters;

        public LegacyFileReader(string fileName)
        {
            this.fileName = fileName;
        }

        public ProjectData Load(Dictionary<string, int> parameters)
        {
            this.parameters = parameters;
            using (FileStream fs = new FileStream(this.fileName, FileMode.Open, FileAccess.Read))
            {
                this.reader = new MfcArchiveReader(fs, Encoding.Default);
                this.ReadHeader();
                this.ReadProjectProperties();
                this.ReadVersionParms();
                this.ReadListBlocksUsed();
                this.ReadPages();
                this.ReadSubroutines();
                this.ReadConnections();
                this.ReadParameters();
            }

            return this.BuildProject();
        }

        private ProjectData BuildProject()
        {
            return new ProjectData
            {
                ProjectInfo = new Models.ProjectInfo
                {
                    Directory = Path.GetDirectoryName(this.fileName),
                    DriveModel = this.driveType,
                    Name = Path.GetFileNameWithoutExtension(this.fileName),
                    Properties = new Models.ProjectProperties
                    {
                        Author = this.author,
                        Comments = this.comments,
                        Company = this.company,
                        Function = this.function,
                        IsProjectLocked = false,
                        Machine = this.machine,
                        SoftwareId = this.userSoftwareId,
                        UserID = this.user
                    }
                },
                Pages = this.pages
            };
        }

        private void ReadHeader()
        {
            reader.Read(out this.version);
            //  read the 1st integer in the archive = version
            if (this.version < 0)
            {
                reader.Read(out this.version);
            }
            if (this.version == 1)
            {
                this.driveType = "G7";
                return;
            }
            reader.Read(out this.user);
            reader.Read(out this.driveType);
            reader.Read(out this.userSoftwareId);
        }

        private void ReadProjectProperties()
        {
            int numberOfBytes;

            reader.Read(out numberOfBytes);
            reader.Read(out this.author);
            reader.Read(out this.company);
            reader.Read(out this.machine);
            reader.Read(out this.function);
            reader.Read(out this.comments);
        }

        private void ReadVersionParms()
        {
            reader.Read(out nTimestampHiword);
            reader.Read(out nTimestampLoword);
            reader.Read(out nDWEZProjectUniqueID);
            reader.Read(out nTypeAndCompileVersion);
            reader.Read(out nUserAssignedProjectID);
        }

        private void ReadListBlocksUsed()
        {
            uint count = reader.ReadCount();
            for (int i = 0; i < count; ++i)
            {
                int id;
                reader.Read(out id);
                this.blocksUsed.Add(id);
            }
        }

        private void ReadPages()
        {
            int numberOfPages;
            reader.Read(out numberOfPages);
            for (int i = 0; i < numberOfPages; ++i)
            {
                string name;
                reader.Read(out name);
                this.pages.Add(new Page(string.Empty, i, i, name));
            }
        }

        private void ReadSubroutines()
        {
            int LAST_ORIGINALLY_USED_BLOCK = 6;

            int numberOfSubroutines;
            reader.Read(out numberOfSubroutines);
            for (int i = 0; i < numberOfSubroutines; ++i)
            {
                string name;
                reader.Read(out name);

                int blockId;
                reader.Read(out blockId);

                ushort isPartOfMainPage;
                reader.Read(out isPartOfMainPage);

                int timestamp;
                reader.Read(out timestamp);

                int targettedDriveType;
                reader.Read(out targettedDriveType);

                this.pages.Add(new SubroutinePage(string.Empty, i, i, name, i,
                    blockId == LAST_ORIGINALLY_USED_BLOCK ? (PortType.CNV_16bit) : (PortType.CNV_32Float)));
            }
        }

        private void ReadConnections()
        {
            int extraParameters;
            reader.Read(out extraParameters);

            int version;
            reader.Read(out version);

            int numberOfConnections;
            reader.Read(out numberOfConnections);
            for (int i = 0; i < numberOfConnections; ++i)
            {
                string className;
                reader.Read(out className);

                int blockId;
                reader.Read(out blockId);
            }
        }

        private void ReadParameters()
        {
            using (FileStream fs = new FileStream(Path.Combine(Path.GetDirectoryName(this.fileName), Path.GetFileNameWithoutExtension(this.fileName) + ".PARMS"), FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        var parts = line.Split(',');
                        int value;
                        if (parts.Length == 2 && int.TryParse(parts[1], out value))
                        {
                            this.parameters.Add(parts[0], value);
                        }
                    }
                }
            }
        }
    }
}
