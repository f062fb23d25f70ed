/*
 * Describes a USB port entry in the XML port list, holding only its device list number beside the
 * inherited No and Type attributes.
 */
using System;
using System.Xml.Serialization;

namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    [Serializable]
    public class UsbPort : LogicalPort
    {
        [XmlElement]
        public int DeviceListNo { get; set; }

        public UsbPort()
        {

        }

        public UsbPort(int deviceListNumber)
        {
            // Every USB port built by this constructor gets port number 10, whatever device list
            // it refers to.
            Number = 10;
            Type = "USB";
            DeviceListNo = deviceListNumber;
        }
    }
}
