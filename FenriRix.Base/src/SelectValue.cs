using System;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that represents the value of a Select parameter
    /// </summary>
    public class SelectValue
    {
        /// <summary>Contains the value of the select value</summary>
        public int Value { get; set; }

        /// <summary>Contains the text of the select value</summary>
        public string Text { get; set; }

        /// <summary>Value display type</summary>
        public ValueDisplayType ValueDisplayType { get; set; }

        /// <summary>Get short value.</summary>
        public string ShortValue
        {
            get
            {
                return FormattedValue;
            }
        }

        /// <summary>Get long value.</summary>
        public string LongValue
        {
            get
            {
                // Gives "value: text", e.g. "1A: Run" for a hexadecimal value; a null Text leaves
                // "1A: ".
                return FormattedValue + ": " + Text;
            }
        }

        /// <summary>Get formatted  value.</summary>
        private string FormattedValue
        {
            get
            {
                switch (ValueDisplayType)
                {
                    case ValueDisplayType.UnsignedInteger:
                        return Value.ToString();
                    case ValueDisplayType.SignedInteger:
                        // The 16-bit register word read as signed, so 65535 shows as -1.
                        return ((short)Value).ToString();
                    case ValueDisplayType.Hexadecimal:
                        // Uppercase hexadecimal without a prefix or padding, e.g. 26 gives "1A".
                        return Value.ToString("X");
                    default:
                        return Value.ToString();
                }
            }
        }
    }
}
