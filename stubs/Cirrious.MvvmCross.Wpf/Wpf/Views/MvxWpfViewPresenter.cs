// Stand-in for the MvvmCross 3 library (Cirrious.MvvmCross.Wpf.Views): only the members that
// ControlSoftware calls.
using System;
using System.Linq;
using System.Windows;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Wpf.Views
{
    public interface IMvxWpfViewPresenter
    {
        void Show(MvxViewModel viewModel);

        FrameworkElement CreateView(MvxViewModel viewModel);

        void ChangePresentation(MvxPresentationHint hint);
    }

    public abstract class MvxWpfViewPresenter : IMvxWpfViewPresenter
    {
        public virtual void Show(MvxViewModel viewModel)
        {
            Present(CreateView(viewModel));
        }

        /// <summary>
        /// Creates for a view model XViewModel a new XView, found among the views of the assembly
        /// that holds the presenter, with the view model as its ViewModel.
        /// </summary>
        public FrameworkElement CreateView(MvxViewModel viewModel)
        {
            var viewModelName = viewModel.GetType().Name;
            var viewName = viewModelName.Substring(0, viewModelName.Length - "Model".Length);
            var viewType = GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == viewName && typeof(IMvxWpfView).IsAssignableFrom(t));
            if (viewType == null)
            {
                throw new InvalidOperationException(String.Format("No view {0} for {1}", viewName, viewModelName));
            }

            var view = (IMvxWpfView)Activator.CreateInstance(viewType);
            view.ViewModel = viewModel;
            return (FrameworkElement)view;
        }

        public abstract void Present(FrameworkElement frameworkElement);

        /// <summary>
        /// Hints that a derived presenter does not handle are ignored.
        /// </summary>
        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
        }
    }
}
