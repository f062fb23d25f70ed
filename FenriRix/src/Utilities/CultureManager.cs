/*
 * Switches the application's culture and looks up localized strings through WPFLocalizeExtension.
 * ChangeCulture sets the culture for the current thread, for threads created later and for
 * LocalizeDictionary, so GetLocalizedString, which reads LocalizeDictionary's culture, follows the
 * latest change.
 */
using System;
using System.Globalization;
using System.Threading;
using WPFLocalizeExtension.Engine;

namespace FenriRix.Utilities
{
	public static class CultureManager
	{
		public static string DefaultAssembly { get; } = "FenriRix";
		public static string DefaultDictionary { get; } = "Text";

		public static void ChangeCulture(CultureInfo culture)
		{
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
			LocalizeDictionary.Instance.Culture = culture;
		}

		public static string GetLocalizedString(string resourceKey)
		{
			return GetLocalizedString(DefaultAssembly, DefaultDictionary, resourceKey, LocalizeDictionary.Instance.Culture);
		}

		static string GetLocalizedString(string resourceAssembly, string resourceDictionary, string resourceKey, CultureInfo cultureToUse)
		{
			try {
				var localized = LocalizeDictionary.Instance.GetLocalizedObject(resourceAssembly, resourceDictionary, resourceKey, cultureToUse);
				return (string) localized;
			}
			catch(Exception) {
				// Any failed lookup, including a non-string result failing the cast, yields the
				// key prefixed with "@", e.g. "@SystemVersion", so a missing entry shows in the UI
				// instead of throwing.
				return "@" + resourceKey;
			}
		}
	}
}
