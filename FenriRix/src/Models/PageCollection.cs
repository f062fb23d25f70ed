/*
 * Keeps every Page ahead of every SubroutinePage by adjusting the position of each insert.
 */
using RenvarelLib.Threading;

namespace FenriRix.Models
{
    public class PageCollection : SynchronizedObservableCollection<PageBase>
    {
        #region Protected Methods
        protected override void InsertItem(int index, PageBase item)
        {
            // For example, with [Page, Page, SubroutinePage], lastPageIndex is 1. A SubroutinePage
            // inserted at 0 moves to 2, and a Page inserted at 3 also moves to 2.
            int lastPageIndex = -1;

            for (int i = 0; i < Count; i++)
            {
                if (this[i] is Page)
                {
                    lastPageIndex = i;
                }
            }

            if (item is SubroutinePage && index <= lastPageIndex)
            {
                index = lastPageIndex + 1;
            }
            else if (item is Page && index > lastPageIndex + 1)
            {
                index = lastPageIndex + 1;
            }

            base.InsertItem(index, item);
        }
        #endregion
    }
}
