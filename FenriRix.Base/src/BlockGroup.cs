using System;
using System.Collections.Generic;
using FenriRix.Base;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that represents a group of blocks and the links among them in the page/program that need to be compiled.
    /// </summary>
    public class BlockGroup
    {
        /// <summary>
        /// The page number of the group.
        /// </summary>
        public int PageNumber { get; private set; }

        /// <summary>
        /// Whether it is a subroutine or not.
        /// </summary>
        public bool IsSubroutine { get; private set; }

        /// <summary>
        /// The list of blocks to be compiled.
        /// </summary>
        public IEnumerable<IBlock> Blocks { get; private set; }

        /// <summary>
        /// The list of links among the blocks.
        /// </summary>
        public IEnumerable<IBlockLink> Links { get; private set; }

        /// <summary>
        /// Constructor that initializes BlockGroup Object.
        /// </summary>
        /// <param name="pageNumber">The page number of the group.</param>
        /// <param name="isSubroutine">Whether it is a subroutine or not.</param>
        /// <param name="blocks">The list of blocks to be compiled.</param>
        /// <param name="links">The list of links among the blocks.</param>
        public BlockGroup(int pageNumber, bool isSubroutine, IEnumerable<IBlock> blocks, IEnumerable<IBlockLink> links)
        {
            // Stores the given sequences as they are; a lazy query would be enumerated again on
            // each read.
            PageNumber = pageNumber;
            IsSubroutine = isSubroutine;
            Blocks = blocks;
            Links = links;
        }
    }
}
