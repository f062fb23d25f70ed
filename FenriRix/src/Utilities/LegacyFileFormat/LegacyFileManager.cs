/*
 * Entry points for the legacy project format. It tests a file's extension, loads a whole project
 * through LegacyFileReader, and loads pages and subroutines through LegacyPageReader. It also maps
 * legacy block ids to current ones through an XML table in the app data folder. Each call builds a
 * fresh reader and hands its arguments straight on, so nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.CustomControls;
using FenriRix.Models;
using RenvarelLib.Threading;

namespace FenriRix.Utilities.LegacyFileFormat
{
    public class LegacyFileManager
    {
        public const string LEGACY_FILE_EXTENSION = ".ydwp";
        public const string LEGACY_PARM_FILE_EXTENSION = ".PARMS";
        public const string LEGACY_PAGE_FILE_EXTENSION = ".ydwg";

        #region Boolean
        public static bool IsLegacyFile(string fileName)
        {
            // The comparison is ordinal and case-sensitive, so a name ending in an upper-case
            // ".YDWP" is not treated as legacy.
            return Path.GetExtension(fileName) == LEGACY_FILE_EXTENSION;
        }
        #endregion

        #region Load
        public static ProjectData Load(string fileName, Dictionary<string, int> parameters)
        {
            var reader = new LegacyFileReader(fileName);
            return reader.Load(parameters);
        }

        public static void LoadPage(ProjectData projectData, string pageName, PageBase page, SynchronizedObservableCollection<TemplateBlock> templateBlocks, Dictionary<string, int> subMapping)
        {
            var pageReader = new LegacyPageReader(projectData, pageName, page, templateBlocks, subMapping);
            pageReader.LoadPage();
        }

        public static void LoadSubroutine(ProjectData projectData, string subroutineName, SubroutinePage subroutine, SynchronizedObservableCollection<TemplateBlock> templateBlocks)
        {
            // Subroutines get no sub mapping: null goes where LoadPage passes subMapping.
            var pageReader = new LegacyPageReader(projectData, subroutineName, subroutine, templateBlocks, null);
            pageReader.LoadPage();
        }

        public static int SearchForBlock(int blockId)
        {
            try
            {
                using (var templateXmlReader = XmlReader.Create(Path.Combine(Directories.GetAppDataDirectoryPath(), "LegacyBlocks.xml")))
                {
                    if (templateXmlReader.ReadToDescendant("Block"))
                    {
                        do
                        {
                            // Descends into the current Block; ReadElementContentAsInt then moves
                            // the reader past the id element.
                            templateXmlReader.ReadToDescendant("LegacyBlockId");
                            var id = templateXmlReader.ReadElementContentAsInt();
                            if (blockId == id)
                            {
                                // Takes the next Dwez10BlockId in document order, so the table
                                // must place it after LegacyBlockId within the same Block.
                                templateXmlReader.ReadToFollowing("Dwez10BlockId");
                                return templateXmlReader.ReadElementContentAsInt();
                            }
                        } while (templateXmlReader.ReadToFollowing("Block"));
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ex.ToString());
            }
            // 0 means no Block matched, or the table was missing or unreadable and the error was
            // logged above.
            return 0;
        }
        #endregion
    }
}
