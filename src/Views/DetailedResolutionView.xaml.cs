/*
 * WPF view for a detailed resolution; its behaviour lives in XAML.
 */
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF.Views
{
    public partial class DetailedResolutionView : MvxWpfView
    {
        public DetailedResolutionView()
        {
            this.InitializeComponent();
        }
    }
}
