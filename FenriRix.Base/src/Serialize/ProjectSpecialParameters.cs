/*
 * Maps the SpecialParameters XML root to six named child elements, each a SerialSpecialParameter
 * with a name, a register and a string value.
 */
using System;
using System.Xml.Serialization;

namespace FenriRix.Base.Serialize
{
    [Serializable]
    [XmlRoot("SpecialParameters")]
    public class ProjectSpecialParameters
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object while
        /// reading XML.
        /// </summary>
        public ProjectSpecialParameters()
        {
        }
        [XmlElement("ProductCode")]
        public SerialSpecialParameter ProductCode { get; set; }

        [XmlElement("DwezEnable")]
        public SerialSpecialParameter DwezEnable { get; set; }

        [XmlElement("ProgramEnable")]
        public SerialSpecialParameter ProgramEnable { get; set; }

        [XmlElement("DwezPlatform")]
        public SerialSpecialParameter DwezPlatform { get; set; }

        [XmlElement("RomEnter")]
        public SerialSpecialParameter RomEnter { get; set; }

        [XmlElement("DriveStatus")]
        public SerialSpecialParameter DriveStatus { get; set; }
    }
}
