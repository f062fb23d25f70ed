/*
 * Empty abstract base that marks screen view models; it adds nothing to BaseViewModel.
 */
namespace FenriRix.Core
{
    public abstract class ScreenViewModel : BaseViewModel
    {
    }
}
