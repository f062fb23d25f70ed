/*
 * Root of the PortInfo.xml document, where each logical port becomes a repeated LogicalPort
 * element under PortSetting. The XmlInclude attributes register the three port subclasses so the
 * serializer can write and read them through xsi:type.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    [XmlInclude(typeof(SerialPort))]
    [XmlInclude(typeof(EthernetPort))]
    [XmlInclude(typeof(UsbPort))]
    [XmlRoot(ElementName = "PortSetting")]
    [System.Serializable]
    public class LocalConnectionSettings
    {
        [XmlElement("LogicalPort")]
        public List<LogicalPort> LogicalPorts { get; set; }

        public LocalConnectionSettings()
        {
            // Starts empty so AddLogicalPort can be called right after construction.
            LogicalPorts = new List<LogicalPort>();
        }

        public void AddLogicalPort(LogicalPort port)
        {
            LogicalPorts.Add(port);
        }


        public void GeneratePortInfoXml()
        {
            var portInfoSerializer = new XmlSerializer(typeof(LocalConnectionSettings));
            // The relative path resolves against the current working directory, and StreamWriter
            // overwrites an existing file there.
            using (var writer = new StreamWriter("PortInfo.xml"))
            {
                portInfoSerializer.Serialize(writer, this);
            }
        }
    }
}
