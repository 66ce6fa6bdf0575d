/*
 * Code-behind of the system page view, built from its markup and exposing its bound view model as
 * a SystemPageViewModel.
 */
using System.Windows;
using Cirrious.CrossCore;
using ControlSoftware.Core.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ControlSoftware.WPF.Views
{
    public partial class SystemPageView
    {
        public new SystemPageViewModel ViewModel
        {
            // The as cast returns null when the base holds another kind of view model.
            get { return base.ViewModel as SystemPageViewModel; }
            set { base.ViewModel = value; }
        }

        public SystemPageView()
        {
            InitializeComponent();
        }
    }
}
