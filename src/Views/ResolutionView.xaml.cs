/*
 * Builds the XAML content for one resolution entry and exposes its view model typed, null when the
 * bound model is another type.
 */
namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class ResolutionView : MvxWpfView
    {
        public new ResolutionViewModel ViewModel
        {
            get { return base.ViewModel as ResolutionViewModel; }
            set { base.ViewModel = value; }
        }

        public ResolutionView()
        {
            InitializeComponent();
        }
    }
}
