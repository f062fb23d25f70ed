/*
 * A subdivision of a block tab. It belongs to one BlockTab, holds its blocks, carries an OrderId
 * for sorting, and gets its text from the resources by TextId.
 */
using System.Collections.Generic;
using FenriRix.Base.Data;
using FenriRix.Base;
using System.Windows;
using RenvarelLib.Logging;
using RenvarelLib.Threading;

namespace Database.Engine.Model
{
    public class BlockSubTab : IBlockSubTab
    {
        public BlockSubTab()
        {
            Blocks = new HashSet<Block>();
        }

        #region Implementation of IBlockSubTab

        public string Text
        {
            // Resolves in the current UI culture with the Resources fallbacks, and gives null if
            // no text exists for TextId.
            get { return Resources.GetTextValue(this.TextId, null); }
        }

        #endregion Implementation of IBlockSubTab

        // Columns
        public int Id { get; set; }

        public int BlockTabId { get; set; }

        public int TextId { get; set; }

        public int OrderId { get; set; }

        // Navigation properties
        public virtual ICollection<Block> Blocks { get; set; }

        public virtual BlockTab BlockTab { get; set; }

        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
