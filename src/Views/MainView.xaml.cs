/*
 * Code-behind of the main view, built from its markup, with a typed ViewModel property over the
 * base one.
 */
using Cirrious.CrossCore;
using System.Windows;
using ControlSoftware.Core.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using ControlSoftware.Core.Services;
using ControlSoftware.Core.Stores.FileIO;
using ControlSoftware.Core;

namespace ControlSoftware.WPF.Views
{
    public partial class MainView
    {

        /// <summary>
        /// Hides the base property; the as cast returns null when the bound view model is not a
        /// MainViewModel, and setting it writes the base.
        /// </summary>
        public new MainViewModel ViewModel
        {
            get { return base.ViewModel as MainViewModel; }
            set { base.ViewModel = value; }
        }

        public MainView()
        {
            InitializeComponent();
        }

        }
}
