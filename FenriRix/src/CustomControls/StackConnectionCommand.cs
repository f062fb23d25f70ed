/*
 * Two undoable delegate commands that carry extra diagram data. Each passes name, execute, undo
 * and canExecute to UndoableDelegateCommand unchanged. One also stores a target link, and the
 * other the links and nodes of a delete, in settable properties.
 */
using System;
using System.Collections.Generic;
using FenriRix.Models;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.CustomControls
{
    internal class StackConnectionCommand : UndoableDelegateCommand
    {
        public BlockLinkModel TargetLink { get; set; }
        /// <summary>
        /// targetLink defaults to null, so TargetLink is null for commands built without it.
        /// </summary>
        public StackConnectionCommand(string name, Action<object> execute, Action<object> undo = null, Predicate<object> canExecute = null, BlockLinkModel targetLink = null)
            : base(name, execute, undo, canExecute)
        {
            TargetLink = targetLink;
        }
    }

    public class StackDeleteCommand : UndoableDelegateCommand
    {
        public IList<BlockLinkModel> Links { get; set; }
        public IList<NodeViewModelBase> Nodes { get; set; }
        /// <summary>
        /// Both lists default to null and are stored as references, as given.
        /// </summary>
        public StackDeleteCommand(string name, Action<object> execute, Action<object> undo = null, Predicate<object> canExecute = null, IList<BlockLinkModel> links = null, IList<NodeViewModelBase> nodes = null)
            : base(name, execute, undo, canExecute)
        {
            Links = links;
            Nodes = nodes;
        }
    }
}
