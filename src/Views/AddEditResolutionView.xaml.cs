/*
 * Hosts the view for adding or editing a resolution, exposing its MvvmCross view model already
 * cast to AddEditResolutionViewModel.
 */
using ControlSoftware.Core.ViewModels;
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF.Views
{
    /// <summary>
    /// Interaction logic for AddEditResolutionView.xaml
    /// </summary>
    public partial class AddEditResolutionView : MvxWpfView
    {
        public new AddEditResolutionViewModel ViewModel
        {
            // Yields null when the bound view model is of another type.
            get { return base.ViewModel as AddEditResolutionViewModel; }
            set { base.ViewModel = value; }
        }

        public AddEditResolutionView()
        {
            this.InitializeComponent();
        }
    }
}
