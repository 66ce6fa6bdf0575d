/*
 * Code-behind for the logos page that loads its XAML and exposes the base MvvmCross view model
 * cast to LogosPageViewModel, which reads as null for any other type.
 */
using Cirrious.MvvmCross.Wpf.Views;
using ControlSoftware.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    public partial class LogosPageView : MvxWpfView
    {
        public LogosPageView()
        {
            this.InitializeComponent();
        }

        public new LogosPageViewModel ViewModel
        {
            get { return base.ViewModel as LogosPageViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
