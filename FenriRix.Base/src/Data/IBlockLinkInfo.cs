/*
 * Settable description of one link: source and target port ids and block numbers.
 */
namespace FenriRix.Base.Data
{
    public interface IBlockLinkInfo
    {
        int SourcePortId { get; set; }
        int TargetPortId { get; set; }
        int SourceBlockNumber { get; set; }
        int TargetBlockNumber { get; set; }
    }
}
