/*
 * Lists resolutions and lets a checkbox limit the list to editable ones, keeping the selected item
 * scrolled into view as the filter or selection changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlSoftware.WPF.Views
{
    using Cirrious.MvvmCross.Wpf.Views;
    using ControlSoftware.Core.ViewModels;

    public partial class ResolutionsPageView : MvxWpfView
    {
        public new ResolutionsPageViewModel ViewModel
        {
            get { return this.DataContext as ResolutionsPageViewModel; }
            set { this.DataContext = value; }
        }

        public ResolutionsPageView()
        {
            InitializeComponent();
        }

        private void CustomOnly_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter(CustomOnlyFilter.IsChecked.Value);
        }

        private void ApplyFilter(bool shouldFilter)
        {
            // The predicate keeps only items whose Resolution is not read-only; a null filter
            // shows every item again.
            if (shouldFilter)
                listBox.Items.Filter = o =>
                    !(o as ResolutionViewModel).Resolution.IsReadOnly;
            else
                listBox.Items.Filter = null;

            // Filtering reshuffles the visible rows, so a still-selected item is scrolled back
            // into view.
            if (listBox.SelectedItem != null)
                listBox.ScrollIntoView(listBox.SelectedItem);
        }

        private void listBox_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is scrolled to.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
                listBox.ScrollIntoView(e.AddedItems[0]);
        }
    }
}
