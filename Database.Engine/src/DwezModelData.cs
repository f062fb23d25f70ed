using System;
using System.Collections.Generic;
using FenriRix.Base.Data;
using FenriRix.Base;

namespace Database.Engine.Model
{
    /// <summary>
    /// This class represents all key model data.
    /// </summary>
    public class DwezModelData
    {
        /// <summary>
        /// Every piece of data is wrapped in Lazy so it is loaded only when first read.
        /// </summary>
        public Lazy<List<IBlockTab>> BlockTabs { get; set; }
        public Lazy<List<IBlockSubTab>> BlockSubTabs { get; set; }
        public Lazy<List<IBlock>> Blocks { get; set; }
        public Lazy<List<SubroutinePortInfo>> SubroutinePorts { get; set; }
        public Lazy<DriveModel> DriveModel { get; set; }
        /// <summary>
        /// The status parameter names: each special parameter status key with its parameter id.
        /// </summary>
        public Lazy<Dictionary<string, string>> StatusParameterNames { get; set; }
        public Lazy<List<DatabaseParameterInfo>> RegularParameters { get; set; }
        public Lazy<List<IScanTimeConnectionLimit>> ScanTimeConnectionLimits { get; set; }
        public Lazy<List<string>> ConnectionParameterIds { get; set; }
        public Lazy<List<IAnalogOutput>> AnalogOutputs { get; set; }
        public Lazy<List<ISpecialConnection>> SpecialConnections { get; set; }
        public Lazy<List<AnalogOutputParameterRelationshipInfo>> AnalogOutputParameterRelationships { get; set; }
    }
}
