/*
 * Shows views in one existing window by replacing its content. A close hint whose view model
 * matches the one shown in that window closes the window itself. Only one view is visible at a
 * time, and presenting a new one discards the previous content.
 */
using System;
using System.Windows;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF
{
    public class MvxCloseableWpfViewPresenter : MvxWpfViewPresenter
    {
        private readonly Window _window;

        public MvxCloseableWpfViewPresenter(Window window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            this._window = window;
        }

        public override void Present(FrameworkElement frameworkElement)
        {
            // Replaces rather than stacks, so no back history is kept here.
            this._window.Content = frameworkElement;
        }

        public override void ChangePresentation(MvxPresentationHint hint)
        {
            var closingHint = hint as MvxClosePresentationHint;
            IMvxWpfView wpfView;
            // All three checks must pass: a close hint, content that is an MvvmCross WPF view, and
            // the very view model being shown. Any other hint leaves the window open.
            if (closingHint != null && (wpfView = this._window.Content as IMvxWpfView) != null && closingHint.ViewModelToClose == wpfView.ViewModel)
            {
                this._window.Close();
            }

            // Runs even after closing, so the base presenter still handles every hint.
            base.ChangePresentation(hint);
        }
    }
}
