using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF.Views
{
    /// <summary>
    /// Interaction logic for ClonePageView.xaml
    /// </summary>
    public partial class ClonePageView : MvxWpfView
    {
        public ClonePageView()
        {
            // Layout and visual states live in the XAML; this class only loads it.
            this.InitializeComponent();
        }
    }
}
