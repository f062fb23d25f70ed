using System.Collections.Generic;

namespace FenriRix.Models
{
    using FenriRix.Utilities;

    /// <summary>
    /// Page data
    /// </summary>
    public class PageData
    {
        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        public PageBase Page { get; private set; }

        /// <summary>
        /// Gets the block links.
        /// </summary>
        /// <value>
        /// The block links.
        /// </value>
        public List<BlockLinkModel> BlockLinks { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageData"/> class.
        /// </summary>
        /// <param name="activePage">The active page.</param>
        /// <param name="blockLinks">The block links.</param>
        public PageData(PageBase activePage, List<BlockLinkModel> blockLinks)
        {
            // Both references are stored as given: no copy of the list and no null check.
            Page = activePage;
            BlockLinks = blockLinks;
        }
    }
}
