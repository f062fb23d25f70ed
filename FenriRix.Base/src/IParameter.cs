/*
 * Mutable description of one drive parameter: its limits, display format, register number, select
 * values and hidden state.
 */
using System.Collections.Generic;

namespace FenriRix.Base
{
    public interface IParameter
    {
        string Name { get; set; }
        string Description { get; set; }
        int CurrentValue { get; set; }
        int DefaultValue { get; set; }
        int LowerLimit { get; set; }
        int UpperLimit { get; set; }
        int Digits { get; set; }
        int DecimalPlace { get; set; }
        string Units { get; set; }
        List<SelectValue> SelectValues { get; set; }
        /// <summary>
        /// Get-only, unlike the settable SelectValues list beside it.
        /// </summary>
        bool HasSelectValues { get; }
        int RegisterNumber { get; set; }
        ValueDisplayType ValueDisplayType { get; set; }
        bool IsHidden { get; set; }
        int HiddenSetValue { get; set; }
        bool HasBitParameters { get; set; }
        bool IsValid();

    }
}
