/*
 * Maps a block row and exposes it as an IBlock. Its parameters come through
 * BlockParameterRelationships: the bit parameters, the parameter names, and the hidden and
 * analog-output name/value maps are all projected from those rows and their Parameter. Texts
 * resolve through Resources by id, and the color comes from the block's tab. The image is read
 * from disk on each access. The constructor starts both collections empty, so a new block never
 * has null Ports or relationships.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FenriRix.Base;
using System.IO;
using System.Windows;
using FenriRix.Base.Data;

namespace Database.Engine.Model
{
    public class Block : IBlock
    {
        /// <summary>
        /// Appended to GraphicOne to build the image file name; for example, a GraphicOne of
        /// "Timer" reads Timer.png.
        /// </summary>
        private const string BLOCK_IMAGE_FORMAT = ".png";

        public Block()
        {
            BlockParameterRelationships = new HashSet<BlockParameterRelationship>();
            Ports = new HashSet<Port>();
        }

        #region Implementation of IBlock

        public int Number
        {
            // Always returns 0, whatever the row holds.
            get { return 0; }
        }

        public string Description
        {
            get { return Resources.GetTextValue(this.DescriptionId, null); }
        }

        public string DetailedDescription
        {
            get { return Resources.GetTextValue(this.DescriptionDetailsID, null); }
        }

        public string HexColor
        {
            // Needs BlockTab to be loaded; a block without one throws here.
            get { return this.BlockTab.HexColor; }
        }

        public IEnumerable<IBitParameter> BitParameters
        {
            // Flattens the bit parameters of every relationship into one sequence, in relationship
            // order.
            get { return this.BlockParameterRelationships.SelectMany(bpr => bpr.BitParameterInfos); }
        }

        IEnumerable<IPort> IBlock.Ports
        {
            get { return this.Ports; }
            // The as-cast stores null when the value is not an ICollection<Port>, so callers must
            // pass such a collection.
            set { this.Ports = value as ICollection<Port>; }
        }

        IEnumerable<string> IBlock.ParameterIds
        {
            get { return this.BlockParameterRelationships.Select(bpr => bpr.Parameter.ParameterName); }
        }

        Dictionary<string, int> IBlock.HiddenParameterIdsAndValues
        {
            get
            {
                // Only hidden rows count. Each one needs a HiddenSetValue and a distinct parameter
                // name, because .Value throws on null and ToDictionary throws on a repeated key.
                return this.BlockParameterRelationships.Where(bpr => bpr.ParameterHidden)
                        .Select(p => new { p.Parameter.ParameterName, p.HiddenSetValue })
                        .ToDictionary(p => p.ParameterName, p => p.HiddenSetValue.Value);
            }
        }

        Dictionary<string, int> IBlock.AnalogOutputParameterIdsAndValues
        {
            get
            {
                // Follows the same rules as the hidden map, applied to rows marked
                // AnalogOutputAssignable and their AnalogOutputValue.
                return this.BlockParameterRelationships.Where(bpr => bpr.AnalogOutputAssignable)
                        .Select(p => new { p.Parameter.ParameterName, p.AnalogOutputValue })
                        .ToDictionary(p => p.ParameterName, p => p.AnalogOutputValue.Value);
            }
        }

        byte[] IBlock.Image
        {
            get
            {
                // Returns null when GraphicOne is unset, the images directory is absent or the
                // file is missing. Otherwise the whole file is read again on every access, with no
                // caching.
                if (this.GraphicOne != null)
                {
                    var blockImagesPath = Directories.GetBlockImagesDirectoryPath();
                    if (Directory.Exists(blockImagesPath))
                    {
                        var filePath = Path.Combine(blockImagesPath, this.GraphicOne + BLOCK_IMAGE_FORMAT);
                        if (File.Exists(filePath))
                        {
                            // Open the file and read as a byte[] array
                            return File.ReadAllBytes(filePath);
                        }
                    }
                }

                return null;
            }
        }

        Point IBlock.Position
        {
            // Always the origin, (0,0).
            get { return new Point(); }
        }

        #endregion

        // Columns
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public int DescriptionId { get; set; }

        public bool RequiresProMode { get; set; }

        public bool UseOnce { get; set; }

        public int BitNumber { get; set; }

        public int? BitParm { get; set; }

        public int BlockTabId { get; set; }

        public int BlockOrder { get; set; }

        public string GraphicOneTextLineOne { get; set; }

        public string GraphicOneTextLineTwo { get; set; }

        public string GraphicTwoTextLineOne { get; set; }

        public string GraphicTwoTextLineTwo { get; set; }

        public int? BlockPairGroupId { get; set; }

        public bool IsCommentSynced { get; set; }

        public string GraphicOne { get; set; }

        public string GraphicTwo { get; set; }

        public bool IsActive { get; set; }

        public int BlockSubTabId { get; set; }

        public int DescriptionDetailsID { get; set; }

        public string HelpFileLink { get; set; }

        public bool SimulatedInputEnabled { get; set; }

        // Navigation properties
        public virtual BlockPairGroup BlockPairGroup { get; set; }

        public virtual ICollection<BlockParameterRelationship> BlockParameterRelationships { get; set; }

        public virtual BlockSubTab BlockSubTab { get; set; }

        public virtual BlockTab BlockTab { get; set; }

        public virtual TextResourceKey TextResourceKey { get; set; }

        public virtual TextResourceKey TextResourceKey1 { get; set; }

        public virtual ICollection<Port> Ports { get; set; }
    }
}
