/*
 * Mirrors SerialParameter's XML attributes but stores Value as a string; the constructor copies
 * only the name and register number, leaving Value unset.
 */
using System;
using System.Xml.Serialization;

namespace FenriRix.Base.Serialize
{
    [Serializable]
    [XmlRoot("Parameter")]
    public class SerialSpecialParameter
    {
        public SerialSpecialParameter()
        {
        }

        public SerialSpecialParameter(IParameter parameter)
        {
            Address = parameter.Name;
            Register = parameter.RegisterNumber;
        }

        [XmlAttribute("Name")]
        public string Address { get; set; }

        [XmlAttribute("Register")]
        public int Register { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
