/*
 * One selectable setting of a bit parameter, whose BitSelectionValue column is a string of binary
 * digits. The IBitParameterSelection members turn that string into numbers in two different ways.
 * One is a full base-2 conversion, and the other cuts a prefix at the parent mask's last '1'. The
 * members also supply a sort order and a localized description.
 */
using System;
using System.ComponentModel;
using FenriRix.Base;
using System.Windows;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base.Data;

namespace Database.Engine.Model
{
    public class BitParameterSelectValue : IBitParameterSelection
    {
        #region Implementation of IBitParameterSelection

        public int Order
        {
            // Rows with no stored order report 999, so they come after any lower order when
            // sorted.
            get { return this.BitSelectionOrder ?? 999; }
        }

        int IBitParameterSelection.BitSelectionValue
        {
            get
            {
                try
                {
                    // Reads the string as base 2, so "101" gives 5; text that is not binary or
                    // does not fit an Int32 is logged and gives 0.
                    return Convert.ToInt32(this.BitSelectionValue, 2);
                }
                catch (Exception)
                {
                    EventLog.LogError("Failed to convert bit mask {0} to integer", this.BitSelectionValue);
                }
                return 0;
            }
        }

        public string BitSelectionString
        {
            get { return this.BitSelectionValue; }
        }

        public int Value
        {
            get
            {
                if (this.BitParameterInfo != null && this.BitParameterInfo.BitMask != null)
                {
                    var bitMask = this.BitParameterInfo.BitMask;
                    var lastIndexOf1 = bitMask.LastIndexOf('1');
                    if (lastIndexOf1 >= 0)
                    {
                        var parsedValue = 0;
                        // Keeps the selection's characters up to and including the mask's last '1'
                        // and parses them as a decimal number. For example, mask "0110" with
                        // selection "1010" keeps "101". A selection shorter than that prefix makes
                        // Substring throw, and a missing mask or one without a '1' yields -1.
                        if (Int32.TryParse(this.BitSelectionValue.Substring(0, lastIndexOf1 + 1), out parsedValue))
                            return parsedValue;
                    }
                }

                return -1;
            }
        }

        public string Description
        {
            get { return Resources.GetTextValue(this.DescriptionId, null); }
        }

        #endregion Implementation of IBitParameterSelection

        public BitParameterSelectValue()
        {
        }

        // Columns
        public int Id { get; set; }
        public int? BitParameterInfoId { get; set; }
        public int? BitSelectionOrder { get; set; }
        public string BitSelectionValue { get; set; }
        public int DescriptionId { get; set; }

        // Navigation properties
        public virtual BitParameterInfo BitParameterInfo { get; set; }
        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
