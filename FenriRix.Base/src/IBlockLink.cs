/*
 * A drawn link between two block ports, with a settable live data string.
 */
namespace FenriRix.Base
{
    public interface IBlockLink
    {
        IPort SourcePort { get; }
        IPort TargetPort { get; }
        IBlock SourceBlock { get; }
        IBlock TargetBlock { get; }
        string LiveData { get; set; }
    }
}
