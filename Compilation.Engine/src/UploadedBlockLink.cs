using FenriRix.Base.Data;

namespace Compilation.Engine
{
    /// <summary>
    /// A link read back from the drive, between blocks by number and ports by Id. Port Id 0 stands
    /// for the first port of a block the program adds itself (a subroutine's output block).
    /// </summary>
    public class UploadedBlockLink : IBlockLinkInfo
    {
        public UploadedBlockLink(int sourcePortId, int targetPortId, int sourceBlockNumber, int targetBlockNumber)
        {
            SourcePortId = sourcePortId;
            TargetPortId = targetPortId;
            SourceBlockNumber = sourceBlockNumber;
            TargetBlockNumber = targetBlockNumber;
        }

        public int SourcePortId { get; set; }

        public int TargetPortId { get; set; }

        public int SourceBlockNumber { get; set; }

        public int TargetBlockNumber { get; set; }
    }
}
