/*
 * A text key that model rows reference by id and that owns its translated values through
 * TextResourceValues. Each entity type that refers to keys gets a collection here. The constructor
 * starts all of them empty, so none is null on a new key.
 */
namespace Database.Engine.Model
{
    using System.Collections.Generic;
    
    public class TextResourceKey
    {
        public TextResourceKey()
        {
            this.BitParameterInfos = new HashSet<BitParameterInfo>();
            this.BitParameterSelectValues = new HashSet<BitParameterSelectValue>();
            this.Blocks = new HashSet<Block>();
            // Block and Port each carry two key navigations, TextResourceKey and TextResourceKey1,
            // and this class has paired collections for both types.
            this.Blocks1 = new HashSet<Block>();
            this.BlockSubTabs = new HashSet<BlockSubTab>();
            this.BlockTabs = new HashSet<BlockTab>();
            this.Parameters = new HashSet<Parameter>();
            this.Ports = new HashSet<Port>();
            this.Ports1 = new HashSet<Port>();
            this.ScanTimeConnectionLimits = new HashSet<ScanTimeConnectionLimit>();
            this.SystemIdentifications = new HashSet<SystemIdentification>();
            this.TextResourceValues = new HashSet<TextResourceValue>();
        }
    
        /// <summary>
        /// Entities pass ids such as DescriptionId and TextId to Resources.GetTextValue, whose
        /// table is keyed by an int text id.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<BitParameterInfo> BitParameterInfos { get; set; }
        public virtual ICollection<BitParameterSelectValue> BitParameterSelectValues { get; set; }
        public virtual ICollection<Block> Blocks { get; set; }
        public virtual ICollection<Block> Blocks1 { get; set; }
        public virtual ICollection<BlockSubTab> BlockSubTabs { get; set; }
        public virtual ICollection<BlockTab> BlockTabs { get; set; }
        public virtual ICollection<Parameter> Parameters { get; set; }
        public virtual ICollection<Port> Ports { get; set; }
        public virtual ICollection<Port> Ports1 { get; set; }
        public virtual ICollection<ScanTimeConnectionLimit> ScanTimeConnectionLimits { get; set; }
        public virtual ICollection<SystemIdentification> SystemIdentifications { get; set; }
        public virtual ICollection<TextResourceValue> TextResourceValues { get; set; }
    }
}
