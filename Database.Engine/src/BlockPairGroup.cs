/*
 * Names a group of blocks; each block joins it through the nullable BlockPairGroupId on Block.
 */
namespace Database.Engine.Model
{
    using System.Collections.Generic;
    
    public class BlockPairGroup
    {
        public BlockPairGroup()
        {
            this.Blocks = new HashSet<Block>();
        }
    
        public int Id { get; set; }
        public string BlockPairGroup1 { get; set; }
    
        public virtual ICollection<Block> Blocks { get; set; }
    }
}
