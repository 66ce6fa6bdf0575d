/*
 * Code-behind of the home page view, built from its markup and exposing its bound view model as a
 * HomePageViewModel.
 */
using System.Windows;
using Cirrious.CrossCore;
using ControlSoftware.Core.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ControlSoftware.Core;

namespace ControlSoftware.WPF.Views
{
    public partial class HomePageView
    {
        public new HomePageViewModel ViewModel
        {
            // The as cast returns null when the base holds another kind of view model.
            get { return base.ViewModel as HomePageViewModel; }
            set { base.ViewModel = value; }
        }

        public HomePageView()
        {
            InitializeComponent();
        }
    }
}
