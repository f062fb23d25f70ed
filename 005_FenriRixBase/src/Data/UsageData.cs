using System;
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
        /// The getter returns a new list, so edits to it do not reach ProjectList. The setter
        /// replaces all entries, and a duplicate Guid makes Dictionary.Add throw.
        /// </summary>
        public List<KeyValuePair<Guid, int>> Projects
        {
            get { return ProjectList?.ToList() ?? new List<KeyValuePair<Guid, int>>(); }
            set
            {
               ProjectList.Clear();
                value.ForEach(p => ProjectList.Add(p.Key, p.Value));
            }
        }

        /// <summary>
        /// Excluded from XML. It round-trips through Projects instead.
        /// </summary>
        [XmlIgnore]
        public Dictionary<Guid, int>  ProjectList { get; set; } = new Dictionary<Guid, int>();


    }
}
