/*
 * Describes one serial port entry in the XML port list: COM number, unit number, framing,
 * byte-to-byte timeout and device list number. Each is a child element of the LogicalPort element.
 * XmlSerializer uses the parameterless constructor when reading entries back. The full constructor
 * sets Type to SERIAL, and the short one fills standard framing defaults.
 */
using System;
using System.Xml.Serialization;

namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    [Serializable]
    public class SerialPort : LogicalPort
    {
        [XmlElement]
        public int COM { get; set; }
        [XmlElement]
        public int UnitNo { get; set; }

        /// <summary>
        /// The XML element name is BaundRate as spelled, so existing files and readers depend on
        /// that exact string and not on the property name.
        /// </summary>
        [XmlElement("BaundRate")]
        public int BaudRate { get; set; }

        [XmlElement]
        public int ByteSize { get; set; }

        /// <summary>
        /// Parity is free text, and the short constructor writes "NONE".
        /// </summary>
        [XmlElement]
        public string Parity { get; set; }

        [XmlElement]
        public int StopBit { get; set; }

        [XmlElement]
        public int Byte2ByteTimeout { get; set; }

        [XmlElement]
        public int DeviceListNo { get; set; }

        public SerialPort()
        {

        }

        /// <summary>
        /// Copies each argument unchanged; no value is range-checked.
        /// </summary>
        public SerialPort(int number,
            int com,
            int unitNo,
            int baudRate,
            int byteSize,
            string parity,
            int stopbit,
            int byte2ByteTimeout,
            int deviceListNo)
        {
            Number = number;
            Type = "SERIAL";
            COM = com;
            UnitNo = unitNo;
            BaudRate = baudRate;
            ByteSize = byteSize;
            Parity = parity;
            StopBit = stopbit;
            Byte2ByteTimeout = byte2ByteTimeout;
            DeviceListNo = deviceListNo;
        }

        /// <summary>
        /// 8 data bits, no parity, 1 stop bit; the caller sets DeviceListNo.
        /// </summary>
        public SerialPort(int number, int com, int unitNo, int baudRate)
            : this(number, com, unitNo, baudRate, 8, "NONE", 1, 10, 0)
        {
        }
    }
}
