/*
 * Builds the connect-to page from its XAML and exposes the bound view model as its concrete page
 * type, or null for another type.
 */
namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class ConnectToPageView : MvxWpfView
    {
        public new ConnectToPageViewModel ViewModel
        {
            get { return base.ViewModel as ConnectToPageViewModel; }
            set { base.ViewModel = value; }
        }

        public ConnectToPageView()
        {
            InitializeComponent();
        }
    }
}
