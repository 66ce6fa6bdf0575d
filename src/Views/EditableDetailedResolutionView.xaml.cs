/*
 * WPF view for an editable detailed resolution; only the constructor is in code, the rest lives in
 * XAML.
 */
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF.Views
{
    /// <summary>
    /// Interaction logic for EditableDetailedResolutionView.xaml
    /// </summary>
    public partial class EditableDetailedResolutionView : MvxWpfView
    {
        public EditableDetailedResolutionView()
        {
            this.InitializeComponent();
        }
    }
}
