/*
 * Types the still view's model and opens the sender button's context menu, anchored at the centre
 * of that button.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class StillView : MvxWpfView
    {
        public new StillViewModel ViewModel
        {
            get { return base.ViewModel as StillViewModel; }
            set { base.ViewModel = value; }
        }

        public StillView()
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

            // RelativePoint offsets start at the button's top-left corner, so half its actual
            // width and height reach the centre; an 80 by 40 button gives 40 and 20.
            button.ContextMenu.HorizontalOffset = button.ActualWidth / 2;
            button.ContextMenu.VerticalOffset = button.ActualHeight / 2;
            // Opening last means the target, placement and offsets are in effect when it shows.
            button.ContextMenu.IsOpen = true;
        }
    }
}
