/*
 * A palette tab with its colour, type, order and a synchronized collection of sub-tabs.
 */
using FenriRix.Base.Data;
using RenvarelLib.Threading;

namespace FenriRix.Base
{
    public interface IBlockTab
    {
        int Id { get; }
        string Text { get; }
        string HexColor { get; }
        int TabType { get; }
        SynchronizedObservableCollection<IBlockSubTab> SubTabs { get; }
        int OrderId { get; }
    }
}
