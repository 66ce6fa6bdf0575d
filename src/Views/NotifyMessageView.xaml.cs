/*
 * MvvmCross WPF view with no logic of its own; the constructor only loads the layout defined in
 * its XAML.
 */
using Cirrious.MvvmCross.Wpf.Views;
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    /// <summary>
    /// Interaction logic for NotifyMessageView.xaml
    /// </summary>
    public partial class NotifyMessageView : MvxWpfView
    {
        public NotifyMessageView()
        {
            InitializeComponent();
        }
    }
}
