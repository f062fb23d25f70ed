/*
 * Holds the blocks, links and nested subgroups of one uploaded group, plus whether it is a
 * subroutine group.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Base.Data
{
    public class UploadedGroup
    {
        /// <summary>
        /// Each sequence is copied into a new list, and a null argument becomes an empty list, so
        /// the three lists are never null.
        /// </summary>
        public UploadedGroup(IEnumerable<IBaseBlock> blocks, IEnumerable<IBlockLinkInfo> links, bool isSubroutineGroup, IEnumerable<UploadedSubGroup> subGroups = null)
        {
            Blocks = blocks?.ToList() ?? new List<IBaseBlock>();
            Links = links?.ToList() ?? new List<IBlockLinkInfo>();
            IsSubroutineGroup = isSubroutineGroup;
            UploadedSubGroups = subGroups?.ToList() ?? new List<UploadedSubGroup>();
        }

        public List<IBaseBlock> Blocks { get; }

        public List<IBlockLinkInfo> Links { get; }

        public bool IsSubroutineGroup { get; }

        public List<UploadedSubGroup> UploadedSubGroups { get; }
    }
}
