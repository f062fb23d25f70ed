using System;
using System.Windows.Markup;

namespace FenriRix.Utilities
{
	/// <summary>
	/// Markup extension the views use to look up their texts in the Text dictionary, e.g.
	/// {u:Loc Menu_File}. The text is read once, when the view is loaded.
	/// </summary>
	[MarkupExtensionReturnType(typeof(string))]
	public class LocExtension : MarkupExtension
	{
		public LocExtension()
		{
		}

		public LocExtension(string key)
		{
			Key = key;
		}

		[ConstructorArgument("key")]
		public string Key { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return CultureManager.GetLocalizedString(Key);
		}
	}
}
