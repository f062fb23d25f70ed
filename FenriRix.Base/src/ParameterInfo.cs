using System;
using System.Collections.Generic;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that represents data of 64-bit or string parameters 
    /// </summary>
    public class ParameterInfo : FenriRix.Base.IParameter
    {
        /// <summary>Contains the parameter name</summary>
        public string Name { get; set; }

        /// <summary>Contains the parameter description</summary>
        public string Description { get; set; }

        /// <summary>Contains the parameter current value</summary>
        public int CurrentValue { get; set; }

        /// <summary>Contains the parameter default value</summary>
        public int DefaultValue { get; set; }

        /// <summary>Contains the parameter lower limit</summary>
        public int LowerLimit { get; set; }

        /// <summary>Contains the parameter upper limit</summary>
        public int UpperLimit { get; set; }

        /// <summary>Contains the number of digits the parameter has e.g. 5 digits -> 4 (2 bits + decimal point) , 16.23 -> 5 (4 bits + decimal point)</summary>
        public int Digits { get; set; }

        /// <summary>Contains how far to the right the decimal point is. e.g 5 digits, 2 decimal place </summary>
        public int DecimalPlace { get; set; }

        /// <summary>Contains the parameter units</summary>
        public string Units { get; set; }

        /// <summary>Contains the list of select values</summary>
        public List<SelectValue> SelectValues { get; set; }

        /// <summary>True if the parameter has select values and false otherwise</summary>
        public bool HasSelectValues { get { return SelectValues?.Count > 0; } }

        /// <summary>Contains a numeric parameter's Register Number (Not applicable for last analog pulse)</summary>
        public int RegisterNumber { get; set; }

		/// <summary>Indicates how to interpret numeric parameter's value</summary>
		public ValueDisplayType ValueDisplayType { get; set; }

		/// <summary>Hidden Flag Indication</summary>
		public bool IsHidden { get; set; }

		/// <summary>Is an analog output select parameter</summary>
		public bool IsAnalogOutputParameter { get; set; }

        /// <summary>Contains the parameter last set value</summary>        
        public int HiddenSetValue { get; set; }

        /// <summary>True if the parameter has bit parameters and false otherwise</summary>
        public bool HasBitParameters { get; set; }
        
        /// <summary>
        /// Determines if the parameter is within the proper range of values.
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        public bool IsValid()
        {
            // An UpperLimit of 0 or less means no range is checked. Any value below 65536 passes
            // then, including negatives; otherwise LowerLimit and UpperLimit both count as valid,
            // e.g. limits 0..100 accept 100.
            return (UpperLimit <= 0 && CurrentValue < Math.Pow(2, 16)) || (CurrentValue >= LowerLimit && CurrentValue <= UpperLimit);
        }
    }
}
