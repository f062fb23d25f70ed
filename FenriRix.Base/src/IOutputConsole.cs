/*
 * Text sink: Print writes text and Clear removes it; MEF exports implementers.
 */
using System.ComponentModel.Composition;

namespace FenriRix.Base
{
    [InheritedExport]
    public interface IOutputConsole
    {
        void Print(string text);
        void Clear();
    }
}
