/*
 * Treats two project infos as equal when both are null, or when both serialize through
 * FileManager.ToXElement to the same XML text, compared ordinally.
 */
using System;
using System.Collections.Generic;
using FenriRix.Models;
using FenriRix.Utilities;

namespace FenriRix.Base
{
    public class ProjectInfoEqualityComparer : IEqualityComparer<ProjectInfo>
    {
        public bool Equals(ProjectInfo x, ProjectInfo y)
        {
            if (Object.ReferenceEquals(x, null) && Object.ReferenceEquals(y, null))
                return true;
            else if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;
            // Any difference in the produced text, including letter case, makes the two values
            // unequal.
            var xml1 = FileManager.ToXElement(x, true).ToString();
            var xml2 = FileManager.ToXElement(y, true).ToString();
            return string.Compare(xml1, xml2, StringComparison.Ordinal) == 0;
        }

        public int GetHashCode(ProjectInfo obj)
        {
            return obj.GetHashCode();
        }
    }
}
