// Stand-in for the MvvmCross 3 library (Cirrious.MvvmCross.Wpf.Views): only the members that
// ControlSoftware calls.
using System.Windows.Controls;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Wpf.Views
{
    public interface IMvxWpfView
    {
        MvxViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// A view whose view model is its DataContext, so its bindings read the view model.
    /// </summary>
    public class MvxWpfView : UserControl, IMvxWpfView
    {
        public MvxViewModel ViewModel
        {
            get { return DataContext as MvxViewModel; }
            set { DataContext = value; }
        }
    }
}
