using Cirrious.MvvmCross.ViewModels;

namespace ControlSoftware.Core.ViewModels
{
    public class NewEthernetConnectToViewModel : MvxViewModel
    {
    }
}
