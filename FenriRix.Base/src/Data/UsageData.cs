using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace FenriRix.Base.Data
{
    /// <summary>
    /// Serializable by XmlSerializer. Projects carries the data, because ProjectList is a
    /// Dictionary, which XmlSerializer cannot write.
    /// </summary>
    [Serializable]
    public class UsageData
    {
        public Guid ApplicationGuid { get; set; }
        /// <summary>
        /// The getter returns a new array, so edits to it do not reach ProjectList. The setter
        /// replaces all entries, and a duplicate Guid makes Dictionary.Add throw.
        /// </summary>
        public DictionaryEntry[] Projects
        {
            get { return ProjectList?.Select(p => new DictionaryEntry(p.Key, p.Value)).ToArray() ?? new DictionaryEntry[0]; }
            set
            {
               ProjectList.Clear();
                value.ToList().ForEach(p => ProjectList.Add((Guid)p.Key, (int)p.Value));
            }
        }

        /// <summary>
        /// Excluded from XML. It round-trips through Projects instead.
        /// </summary>
        [XmlIgnore]
        public Dictionary<Guid, int>  ProjectList { get; set; } = new Dictionary<Guid, int>();


    }
}
