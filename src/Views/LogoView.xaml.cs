/*
 * Shows the logo view, typing its view model and opening the clicked button's context menu at that
 * button's centre.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class LogoView : MvxWpfView
    {
        public new LogoViewModel ViewModel
        {
            get { return base.ViewModel as LogoViewModel; }
            set { base.ViewModel = value; }
        }

        public LogoView()
        {
            InitializeComponent();
        }

        private void DisplayGearMenu(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement =
                System.Windows.Controls.Primitives.PlacementMode.RelativePoint;

            // With RelativePoint the offsets count from the button's top-left, so halving
            // ActualWidth and ActualHeight centres the menu's corner; a 60 by 30 button yields 30
            // and 15.
            button.ContextMenu.HorizontalOffset = button.ActualWidth / 2;
            button.ContextMenu.VerticalOffset = button.ActualHeight / 2;
            // Set after placement so the menu opens already positioned on its target.
            button.ContextMenu.IsOpen = true;
        }
    }
}
