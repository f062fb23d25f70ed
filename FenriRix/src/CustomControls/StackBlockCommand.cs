/*
 * Undoable delegate command that also carries an optional TemplateBlock for code holding the
 * command to read; the other arguments pass straight to the base constructor.
 */
namespace FenriRix.CustomControls
{
    using System;

    using Telerik.Windows.Diagrams.Core;
    public class StackBlockCommand : UndoableDelegateCommand
    {
        #region Properties

        public TemplateBlock TargetBlock { get; set; }
        #endregion
        #region Constructors
        public StackBlockCommand(string name, Action<object> execute, Action<object> undo = null, Predicate<object> canExecute = null, TemplateBlock targetBlock = null) 
            : base(name, execute, undo, canExecute)
        {
            this.TargetBlock = targetBlock;
        }
        #endregion
    }
}
