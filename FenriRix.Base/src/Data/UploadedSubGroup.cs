/*
 * Holds the blocks and links of one numbered subgroup inside an uploaded group.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Base.Data
{
    public class UploadedSubGroup
    {
        /// <summary>
        /// Null sequences become empty lists, and private setters keep Blocks and Links non-null;
        /// groupId is stored as Id.
        /// </summary>
        public UploadedSubGroup(IEnumerable<IBaseBlock> blocks, IEnumerable<IBlockLinkInfo> links, int groupId)
        {
            Blocks = blocks?.ToList() ?? new List<IBaseBlock>();
            Links = links?.ToList() ?? new List<IBlockLinkInfo>();
            Id = groupId;
        }

        public List<IBaseBlock> Blocks { get; private set; }

        public List<IBlockLinkInfo> Links { get; private set; }

        public int Id { get; private set; }
    }
}
