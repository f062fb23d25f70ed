/*
 * A top-level tab of blocks, exposed as IBlockTab. It offers a localized text, a color built from
 * three integer columns and an observable sub-tab list.
 */
using System.Collections.Generic;
using FenriRix.Base;
using System.Windows;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base.Data;

namespace Database.Engine.Model
{
    public class BlockTab : IBlockTab
    {
        /// <summary>
        /// Backs SubTabs. It is created empty on first access and is separate from the BlockSubTabs
        /// navigation collection, which nothing in this class copies into it.
        /// </summary>
        private SynchronizedObservableCollection<IBlockSubTab> _subTabs;

        public BlockTab()
        {
            Blocks = new HashSet<Block>();
            BlockSubTabs = new HashSet<BlockSubTab>();
        }

        #region Implementation of IBlockTab

        public string Text
        {
            get { return Resources.GetTextValue(this.TextId, null); }
        }

        public string HexColor
        {
            // Each channel prints as two uppercase hex digits, so 255, 128, 0 gives "#FF8000".
            // Values outside 0 to 255 give more digits and break the six-digit form.
            get { return string.Format("#{0}{1}{2}", this.Red.ToString("X2"), this.Green.ToString("X2"), this.Blue.ToString("X2")); }
        }

        public SynchronizedObservableCollection<IBlockSubTab> SubTabs
        {
            get { return _subTabs ?? (_subTabs = new SynchronizedObservableCollection<IBlockSubTab>()); }
        }

        #endregion Implementation of IBlockTab

        // Columns
        public int Id { get; set; }

        public int TextId { get; set; }

        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }

        public int TabType { get; set; }

        public int OrderId { get; set; }

        // Navigation properties
        public virtual ICollection<Block> Blocks { get; set; }

        public virtual ICollection<BlockSubTab> BlockSubTabs { get; set; }

        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
