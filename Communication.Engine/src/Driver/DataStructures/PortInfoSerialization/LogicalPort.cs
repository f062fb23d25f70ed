/*
 * Abstract base of every port entry, carrying the port number and type name as the XML attributes
 * No and Type.
 */
using System;
using System.Xml.Serialization;

namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
   [Serializable]
    public abstract class LogicalPort
    {
        [XmlAttribute("No")]
        public int Number { get; set; }
        [XmlAttribute("Type")]
        public string Type { get; set; }

    }
}
