/*
 * Describes one TCP port entry in the XML port list, with address, socket port, optional size
 * limit and device list number as child elements. The numbered LogicalPort attributes sit on the
 * same element. XmlSerializer uses the parameterless constructor when reading entries back, while
 * the full constructor sets Type to ETHERNET.
 */
using System;
using System.Xml.Serialization;

namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    [Serializable]
    public class EthernetPort : LogicalPort
    {
        /// <summary>
        /// XmlElement without a name uses the property name, so the element is written as IPAdress,
        /// and renaming the property changes the file format.
        /// </summary>
        [XmlElement]
        public string IPAdress { get; set; }
        [XmlElement]
        public int SocketPort { get; set; }
        [XmlElement]
        public bool LimitEnable { get; set; }
        [XmlElement]
        public int LimitSize { get; set; }

        [XmlElement]
        public int DeviceListNo { get; set; }

        public EthernetPort()
        {

        }

        /// <summary>
        /// Copies each argument unchanged; no value is range-checked.
        /// </summary>
        public EthernetPort(int number, string ipAddress, int socketPort, bool limitEnable, int limitSize, int deviceListNo)
        {
            Number = number;
            Type = "ETHERNET";
            IPAdress = ipAddress;
            SocketPort = socketPort;
            LimitEnable = limitEnable;
            LimitSize = limitSize;
            DeviceListNo = deviceListNo;
        }

        /// <summary>
        /// Modbus TCP socket port 502, no size limit; the caller sets DeviceListNo.
        /// </summary>
        public EthernetPort(int number, string ipAddress)
            : this(number, ipAddress, 502, false, 0, 0)
        {
        }
    }
}
