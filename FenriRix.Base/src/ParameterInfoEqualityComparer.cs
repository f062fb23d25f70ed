using System;
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that checks for equality based on the ParameterInfo.Name Property
    /// </summary>
    public class ParameterInfoEqualityComparer : IEqualityComparer<ParameterInfo>
    {
        /// <summary>
        /// Matches GetHashCode: both ignore case, so "p1" and "P1" are one parameter. Two nulls
        /// count as equal.
        /// </summary>
        public bool Equals(ParameterInfo x, ParameterInfo y)
        {
            // Check whether the compared objects reference the same data. 
            if (x == null && y == null)
                return true;
            else if (x == null || y == null)
                return false;

            // Check for equality
            return x.Name.Equals(y.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Built from the lower-cased name, so names differing only in case share a hash. Sum order
        /// does not matter, so anagrams collide.
        /// </summary>
        public int GetHashCode(ParameterInfo obj)
        {
            // Get hash code for the Name field, ignoring case.
            return obj.Name.ToLowerInvariant().ToCharArray().Select(c => Convert.ToByte(c)).Sum(b => b ^ 0x02);
        }
    }
}
