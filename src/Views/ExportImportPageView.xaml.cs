/*
 * WPF view for the export/import page; its behaviour lives in XAML.
 */
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF.Views
{
    public partial class ExportImportPageView : MvxWpfView
    {
        public ExportImportPageView()
        {
            this.InitializeComponent();
        }
    }
}
