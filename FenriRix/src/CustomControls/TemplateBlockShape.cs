/*
 * Diagram shape for template blocks, with an empty constructor, so all of its behaviour comes from
 * BaseBlockShape.
 */
#region Using Statements

using System.Windows;
using System.Windows.Controls;
using RenvarelLib.Events;
using FenriRix.Base;
using FenriRix.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

#endregion

namespace FenriRix.CustomControls
{
    public class TemplateBlockShape : BaseBlockShape
    {
        public TemplateBlockShape()
        {
        }
    }
}
