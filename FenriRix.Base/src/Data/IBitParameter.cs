/*
 * Read-only parameter split into bit fields, each with a mask string and the selections it allows.
 */
using System.Collections.Generic;

namespace FenriRix.Base.Data
{
    public interface IBitParameter
    {
        int Id { get; }
        string BaseParameterName { get; }
        string Name { get; }
        string BitMask { get; }
        string Description { get; }
        IEnumerable<IBitParameterSelection> Selections { get; }
    }
}
