/*
 * Types the preset view's model and pops the sender button's context menu out from the middle of
 * that button.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class PresetView : MvxWpfView
    {
        public new PresetViewModel ViewModel
        {
            get { return base.ViewModel as PresetViewModel; }
            set { base.ViewModel = value; }
        }

        public PresetView()
        {
            InitializeComponent();
        }

        private void DisplayGearMenu(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement =
                System.Windows.Controls.Primitives.PlacementMode.RelativePoint;

            // Offsets under RelativePoint are taken from the button's top-left, so half its
            // rendered size lands at the centre: 50 by 24 gives 25 and 12.
            button.ContextMenu.HorizontalOffset = button.ActualWidth / 2;
            button.ContextMenu.VerticalOffset = button.ActualHeight / 2;
            // Opened only after target, placement and offsets are set, so it shows in place.
            button.ContextMenu.IsOpen = true;
        }
    }
}
