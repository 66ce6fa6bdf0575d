/*
 * Types the bound view model and opens the sender button's context menu centred on that button.
 */
using System.Windows;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class ConnectToView : MvxWpfView
    {
        public new ConnectToViewModel ViewModel
        {
            get { return base.ViewModel as ConnectToViewModel; }
            set { base.ViewModel = value; }
        }

        public ConnectToView()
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

            // RelativePoint measures offsets from the button's top-left corner, so half its actual
            // size puts the menu's corner at its centre: a 40 by 20 button gives offsets 20 and
            // 10.
            button.ContextMenu.HorizontalOffset = button.ActualWidth / 2;
            button.ContextMenu.VerticalOffset = button.ActualHeight / 2;
            // Opening comes last so the target, placement and offsets already apply when the menu
            // appears.
            button.ContextMenu.IsOpen = true;
        }
    }
}
