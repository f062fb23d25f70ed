/*
 * Writes one parameter as a Parameter element with Name, Register and Value attributes.
 */
using System;
using System.Xml.Serialization;

namespace FenriRix.Base.Serialize
{
    [Serializable]
    [XmlRoot("Parameter")]
    public class SerialParameter
    {
        /// <summary>
        /// XmlSerializer uses this constructor when reading.
        /// </summary>
        public SerialParameter()
        {
        }

        public SerialParameter(IParameter parameter)
        {
            Address = parameter.Name;
            Register = parameter.RegisterNumber;
            // A hidden parameter exports its HiddenSetValue instead of CurrentValue; either result
            // is cast to fit the 16-bit Value.
            Value = (ushort) (parameter.IsHidden ? parameter.HiddenSetValue : parameter.CurrentValue);
        }

        [XmlAttribute("Name")]
        public string Address { get; set; }

        [XmlAttribute("Register")]
        public int Register { get; set; }

        [XmlAttribute("Value")]
        public ushort Value { get; set; }
    }
}
