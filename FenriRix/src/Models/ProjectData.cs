/*
 * Plain container bundling a project's info, pages, EEPROM bytes and download parameters, with no
 * logic of its own.
 */
using System.Collections.Generic;
using FenriRix.Base.Serialize;

namespace FenriRix.Models
{
    public class ProjectData
    {
        public ProjectInfo ProjectInfo { get; set; }
        
        public IEnumerable<PageBase> Pages { get; set; }

        public byte[] EepromData { get; set; }

        public DownloadParameters DownloadParameters { get; set; }
    }
}
