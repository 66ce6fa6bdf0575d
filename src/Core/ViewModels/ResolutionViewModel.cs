using Cirrious.MvvmCross.ViewModels;
using ControlSoftware.Core.Devices;

namespace ControlSoftware.Core.ViewModels
{
    public class ResolutionViewModel : MvxViewModel
    {
        public Resolution Resolution { get; set; }
    }
}
