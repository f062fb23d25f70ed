/*
 * Orders parameters by name on three keys: the first character by char code, then the number right
 * after it, then the number after the first dash. So "R2" sorts before "R10", and "R2-3" before
 * "R2-10". A key that cannot be read counts as 0.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FenriRix.Base
{
    public class ParameterOrderComparer : IComparer<IParameter>
    {
        public int Compare(IParameter x, IParameter y)
        {
            // An empty name throws here, since the first character is read without a check.
            var xChar = x.Name[0];
            var yChar = y.Name[0];

            int xValue;
            // The digits must follow the first character directly, so "R" or "Rx5" gives an empty
            // match and counts as 0.
            var xValueString = Regex.Match(x.Name.Substring(1), @"^\d+").ToString();
            var xKnownValue = int.TryParse(xValueString, out xValue) ? xValue : 0;

            int yValue;
            var yValueString = Regex.Match(y.Name.Substring(1), @"^\d+").ToString();
            var yKnownValue = int.TryParse(yValueString, out yValue) ? yValue : 0;

            int xSpecialChars;
            // With no dash, IndexOf gives -1, so the whole name is parsed, which gives 0 unless
            // the name is itself a number.
            var xSpecialString = x.Name.Substring(x.Name.IndexOf("-") + 1);
            var xSpecialValue = int.TryParse(xSpecialString, out xSpecialChars) ? xSpecialChars : 0;

            int ySpecialChars;
            var ySpecialString = y.Name.Substring(y.Name.IndexOf("-") + 1);
            var ySpecialValue = int.TryParse(ySpecialString, out ySpecialChars) ? ySpecialChars : 0;


            if (xChar == yChar)
            {
                if (xKnownValue == yKnownValue)
                {
                    if (xSpecialValue == ySpecialValue)
                        return 0;
                    else if (xSpecialValue < ySpecialValue)
                        return -1;
                    else
                        return 1;
                }                
                else if (xKnownValue < yKnownValue)
                    return -1;
                else
                    return 1;
            }
            else if (xChar < yChar)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
