/*
 * Builds the stills page's XAML content and exposes the bound view model as its concrete page
 * type, null if the bound model differs.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class StillsPageView : MvxWpfView
    {
        public new StillsPageViewModel ViewModel
        {
            get { return base.ViewModel as StillsPageViewModel; }
            set { base.ViewModel = value; }
        }

        public StillsPageView()
        {
            InitializeComponent();
        }
    }
}
