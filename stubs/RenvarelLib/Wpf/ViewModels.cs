// Stand-in for the maker's support library (RenvarelLib): base of the program's view models.
using RenvarelLib.Events;

namespace RenvarelLib.Wpf.ViewModels
{
    public abstract class RenvarelViewModel : NotifyPropertyChanged
    {
    }
}
