using System;
using System.Windows;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace ControlSoftware.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private bool _setupComplete;

        /// <summary>
        /// Once MainWindow is up, puts the presenter over it, runs the MvvmCross setup and shows
        /// the first view model.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (!_setupComplete)
            {
                _setupComplete = true;
                var presenter = new MvxCloseableWpfViewPresenter(MainWindow);
                var setup = new Setup(Dispatcher, presenter);
                setup.Initialize();

                Mvx.Resolve<IMvxAppStart>().Start();
            }

            base.OnActivated(e);
        }
    }
}
