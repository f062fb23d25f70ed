/*
 * Looks up localized strings in a static table keyed first by text id, then by culture name. The
 * table must be assigned before any lookup; until then, and for unknown ids, every lookup returns
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using RenvarelLib;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.Data;
using RenvarelLib.Threading;
using System.Windows;
using System.Collections.Concurrent;
using System.Globalization;

namespace Database.Engine
{
    internal static class Resources
    {
        private static readonly string defaultCulture = new CultureInfo("en-US").Name;

        internal static Dictionary<int, Dictionary<string, string>> TextResourceDictionary { get; set; }

        internal static string GetTextValue(int textResourceId, string cultureCode = null)
        {
            if (TextResourceDictionary == null)
                return null;

            if (!TextResourceDictionary.ContainsKey(textResourceId))
                return null;

            // Culture names must match the keys exactly. A null or empty code means the current UI
            // culture.
            if (string.IsNullOrEmpty(cultureCode))
                cultureCode = CultureInfo.CurrentUICulture.Name;

            // If the current culture is not found then fall back to en-US
            if (!TextResourceDictionary[textResourceId].ContainsKey(cultureCode))
            {
                // For example, a request for "fr-CA" on an entry holding only "en-US" and "de-DE"
                // returns the "en-US" text.
                cultureCode = defaultCulture;
                if (!TextResourceDictionary[textResourceId].ContainsKey(cultureCode))
                {
                    // fall back to the first language that is found for this text resource
                    if (TextResourceDictionary[textResourceId].Any())
                        cultureCode = TextResourceDictionary[textResourceId].Keys.First();
                    else
                        return null;
                }
            }

            return TextResourceDictionary[textResourceId][cultureCode];
        }
    }
}
