/*
 * Decides equality of project properties field by field, with a null value equal only to another
 * null.
 */
using System;
using System.Collections.Generic;
using FenriRix.Models;

namespace FenriRix.Base
{
    public class ProjectPropertiesEqualityComparer : IEqualityComparer<ProjectProperties>
    {
        public bool Equals(ProjectProperties x, ProjectProperties y)
        {
            if (Object.ReferenceEquals(x, null) && Object.ReferenceEquals(y, null))
                return true;
            else if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;
            // The string fields compare ordinally and case-sensitively, while SoftwareId,
            // IsProjectLocked and IsPublicProject use ==. The chain stops at the first mismatch.
            // For example, Author "Ann" against "ann" returns false without checking the other
            // fields.
            return (x.Author == null ? y.Author == null : x.Author.Equals(y.Author, StringComparison.Ordinal))
                && (x.Company == null ? y.Company == null : x.Company.Equals(y.Company, StringComparison.Ordinal))
                && (x.Comments == null ? y.Comments == null : x.Comments.Equals(y.Comments, StringComparison.Ordinal))
                && (x.Function == null ? y.Function == null : x.Function.Equals(y.Function, StringComparison.Ordinal))
                && (x.UserID == null ? y.UserID == null : x.UserID.Equals(y.UserID, StringComparison.Ordinal))
                && (x.Machine == null ? y.Machine == null : x.Machine.Equals(y.Machine, StringComparison.Ordinal))
                && (x.SoftwareId == null ? y.SoftwareId == null : x.SoftwareId == y.SoftwareId)
                && (x.IsProjectLocked == null ? y.IsProjectLocked == null : x.IsProjectLocked == y.IsProjectLocked)
                && x.IsPublicProject == y.IsPublicProject;
        }

        public int GetHashCode(ProjectProperties obj)
        {
            return obj.GetHashCode();
        }
    }
}
