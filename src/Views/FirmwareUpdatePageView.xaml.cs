/*
 * Builds the firmware update page's XAML content and exposes the bound view model as its concrete
 * type, yielding null when a different type is bound.
 */
namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class FirmwareUpdatePageView : MvxWpfView
    {
        public new FirmwareUpdatePageViewModel ViewModel
        {
            get { return base.ViewModel as FirmwareUpdatePageViewModel; }
            set { base.ViewModel = value; }
        }

        public FirmwareUpdatePageView()
        {
            this.InitializeComponent();
        }
    }
}
