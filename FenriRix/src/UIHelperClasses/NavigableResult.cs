using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using FenriRix.Models;

namespace FenriRix.UIHelperClasses
{
	/// <summary>
	/// If we find an error or search result it is either in a block or a comment, this means we don't need a display name or ID directly in the result object
	/// rendering the search code easier by allowing better encapsulation of logic
	/// </summary>
	public abstract class NavigableResult
	{
		public PageBase Page { get; set; }
		public NodeViewModelBase Block { get; set; }

		/// <summary>
		/// Gives an empty string when Block is null or is neither a block nor a comment.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (Block is BlockModel)
					return ((BlockModel)Block).TemplateBlock.DisplayName;
				else if (Block is CommentModel)
					return ((CommentModel)Block).Content.ToString();
				else
					return "";
			}
		}

		protected NavigableResult(PageBase page = null, NodeViewModelBase block = null)
		{
			Page = page;
			Block = block;
		}
	}
}
