/*
 * Appends timestamped lines to, and clears, the output text held by the imported
 * ProgrammingViewModel, which MEF must supply before Print or Clear is called.
 */
using FenriRix.Base;
using FenriRix.Screens;
using System;
using System.ComponentModel.Composition;

namespace FenriRix.Utilities
{
    [Export]
    public class OutputConsole : IOutputConsole
    {
        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }

        public void Print(string text)
        {
            ProgrammingViewModel.OutputConsoleText += DateTime.Now.ToString() + " - " + text + "\n";
        }
        public void Clear()
        {
            ProgrammingViewModel.OutputConsoleText = "";
        }
    }
}
