/*
 * Code-behind of the device view, built from its markup and exposing its bound view model as a
 * DeviceViewModel.
 */
using Cirrious.CrossCore;
using ControlSoftware.Core.ViewModels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ControlSoftware.WPF.Views
{
    public partial class DeviceView
    {
        /// <summary>
        /// The as cast returns null when the base holds another kind of view model.
        /// </summary>
        public new DeviceViewModel ViewModel
        {
            get { return base.ViewModel as DeviceViewModel; }
            set { base.ViewModel = value; }
        }

        public DeviceView()
        {
            InitializeComponent();
        }
    }
}
