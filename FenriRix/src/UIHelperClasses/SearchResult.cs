/*
 * Records a search hit as a page and block, inherited from NavigableResult, plus an integer
 * relevance score.
 */
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using FenriRix.Models;

namespace FenriRix.UIHelperClasses
{
	public class SearchResult : NavigableResult
	{
		public int Relevance { get; set; }

		public SearchResult(PageBase page, NodeViewModelBase block, int relevance) : base(page, block)
		{
			Relevance = relevance;
		}
	}
}
