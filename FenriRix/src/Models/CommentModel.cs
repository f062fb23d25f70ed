namespace FenriRix.Models
{
    using Core;
    using FenriRix.Utilities;
    using System;
    using System.Windows;
    using Telerik.Windows.Controls.Diagrams;
    using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
    using Telerik.Windows.Diagrams.Core;
    using Enum = System.Enum;

    /// <summary>
    /// Comment model
    /// </summary>
    /// <seealso cref="Telerik.Windows.Controls.Diagrams.Extensions.ViewModels.NodeViewModelBase" />
    public class CommentModel : NodeViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommentModel"/> class.
        /// </summary>
        public CommentModel()
        { }
    }
}
