using System.Collections.ObjectModel;
using Cirrious.MvvmCross.ViewModels;

namespace ControlSoftware.Core.ViewModels
{
    public class ResolutionsPageViewModel : MvxViewModel
    {
        private readonly ObservableCollection<ResolutionViewModel> _resolutions = new ObservableCollection<ResolutionViewModel>();

        public ObservableCollection<ResolutionViewModel> Resolutions
        {
            get { return _resolutions; }
        }
    }
}
