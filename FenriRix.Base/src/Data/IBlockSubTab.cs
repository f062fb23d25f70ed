/*
 * Read-only sub-tab under a block tab, with its text and order.
 */
namespace FenriRix.Base.Data
{
    public interface IBlockSubTab
    {
        int Id { get; }
        string Text { get; }
        int BlockTabId { get; }
        int OrderId { get; }
    }
}
