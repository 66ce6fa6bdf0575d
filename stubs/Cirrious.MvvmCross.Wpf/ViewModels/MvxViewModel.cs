// Stand-in for the MvvmCross 3 library (Cirrious.MvvmCross.ViewModels): only the members that
// ControlSoftware calls.
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Wpf.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public abstract class MvxViewModel
    {
        /// <summary>
        /// Asks the presenter to close the view that shows the given view model.
        /// </summary>
        protected void Close(MvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxWpfViewPresenter>().ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(MvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public MvxViewModel ViewModelToClose { get; private set; }
    }
}
