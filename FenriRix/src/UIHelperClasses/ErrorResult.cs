using FenriRix.Models;

namespace FenriRix.UIHelperClasses
{
	/// <summary>
	/// The page and block are optional, so the message-only form gives an error that has
	/// nothing to navigate to.
	/// </summary>
	public class ErrorResult : NavigableResult
	{
		public string Message { get; set; }

		public ErrorResult(PageBase page, BlockModel block, string message) : base(page, block)
		{
			Message = message;
		}
		public ErrorResult(string message) : base(null, null)
		{
			Message = message;
		}
	}
}
