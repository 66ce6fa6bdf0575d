/*
 * MvvmCross WPF view that loads its XAML and exposes the inherited view model typed as
 * NewEthernetConnectToViewModel. The new property hides the base one, and a view model of another
 * type reads back as null.
 */
using Cirrious.MvvmCross.Wpf.Views;
using ControlSoftware.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    /// <summary>
    /// Interaction logic for NewEthernetConnectToView.xaml
    /// </summary>
    public partial class NewEthernetConnectToView : MvxWpfView
    {
        public new NewEthernetConnectToViewModel ViewModel
        {
            get { return base.ViewModel as NewEthernetConnectToViewModel; }
            set { base.ViewModel = value; }
        }

        public NewEthernetConnectToView()
        {
            InitializeComponent();
        }

    }
}
