using System.Collections.Generic;
using System.Linq;
using System;
using FenriRix.UIHelperClasses;

namespace FenriRix.Base
{
    public class ParameterEqualityComparer : IEqualityComparer<RegularParameter>
    {
        public bool Equals(RegularParameter x, RegularParameter y)
        {
            if (Object.ReferenceEquals(x, null) && Object.ReferenceEquals(y, null))
                return true;
            else if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;
            else
                return x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(RegularParameter obj)
        {
            // Sums each character code of the upper-cased name XOR 2, so names that Equals
            // matches hash alike, e.g. "A1" and "a1" give 67 + 51 = 118; codes above 255 throw.
            return obj.Name.ToUpperInvariant().ToCharArray().Select(c => Convert.ToByte(c)).Sum(b => Convert.ToInt32(b) ^ 2);
        }
    }
}
