/*
 * Defines the XML layout of a parameter download: a Timestamp element and two lists,
 * RelatedParameters and ConnectionParameters, each written as Parameter items holding
 * SerialParameter data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenriRix.Base.Serialize
{
    [System.Serializable]
    [XmlRoot("Parameters")]
    [XmlInclude(typeof(SerialParameter))]
    public class DownloadParameters
    {
        [XmlElement("Timestamp")]
        public string Timestamp { get; set; }

        [XmlArray("RelatedParameters")]
        [XmlArrayItem("Parameter")]
        public List<SerialParameter> RelatedParameters { get; set; }

        [XmlArray("ConnectionParameters")]
        [XmlArrayItem("Parameter")]
        public List<SerialParameter> ConnectionParameters { get; set; }

    }
}
