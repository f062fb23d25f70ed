// Stand-in for WPFLocalizeExtension's LocalizeDictionary, written from the calls FenriRix makes:
// the current localization culture, and lookups in a named assembly's resource dictionary (its
// "<assembly>.<dictionary>" .resources, e.g. FenriRix.Text) through a ResourceManager, which falls
// back from a specific culture to its neutral culture and then to the neutral resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();
        private readonly Dictionary<string, ResourceManager> resourceManagers = new Dictionary<string, ResourceManager>();
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        public CultureInfo Culture
        {
            get { return this.culture; }
            set { this.culture = value ?? CultureInfo.InvariantCulture; }
        }

        /// <summary>
        /// The resource named key in the assembly's dictionary for the culture (null: Culture).
        /// A missing key gives null; a missing assembly or dictionary throws.
        /// </summary>
        public object GetLocalizedObject(string assembly, string dictionary, string key, CultureInfo culture)
        {
            return this.GetResourceManager(assembly, dictionary).GetObject(key, culture ?? this.Culture);
        }

        private ResourceManager GetResourceManager(string assemblyName, string dictionary)
        {
            string id = assemblyName + "." + dictionary;
            lock (this.resourceManagers)
            {
                ResourceManager manager;
                if (!this.resourceManagers.TryGetValue(id, out manager))
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                        ?? Assembly.Load(new AssemblyName(assemblyName));
                    string suffix = "." + dictionary + ".resources";
                    string[] names = assembly.GetManifestResourceNames();
                    string resourceName = names.FirstOrDefault(n => n == id + ".resources") ?? names.FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
                    if (resourceName == null)
                    {
                        throw new MissingManifestResourceException("No resource dictionary " + dictionary + " in " + assemblyName + ".");
                    }

                    manager = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
                    this.resourceManagers[id] = manager;
                }

                return manager;
            }
        }
    }
}
