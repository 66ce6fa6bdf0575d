// Stand-in for the MvvmCross 3 library (Cirrious.MvvmCross.Wpf.Platform): only the members that
// ControlSoftware calls.
using System.Windows.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Wpf.Views;

namespace Cirrious.MvvmCross.Wpf.Platform
{
    public abstract class MvxWpfSetup
    {
        private readonly IMvxWpfViewPresenter _presenter;

        /// <summary>
        /// The dispatcher is not kept: Initialize and the app start run on its thread.
        /// </summary>
        protected MvxWpfSetup(Dispatcher dispatcher, IMvxWpfViewPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>
        /// Registers the presenter and the platform services, then creates and initializes the
        /// app, which registers its start.
        /// </summary>
        public void Initialize()
        {
            var trace = CreateDebugTrace();
            Mvx.RegisterSingleton<IMvxWpfViewPresenter>(_presenter);
            InitializeFirstChance();

            var app = CreateApp();
            app.Initialize();
            trace.Trace(MvxTraceLevel.Diagnostic, "MvxWpfSetup", "Setup complete");
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxTrace CreateDebugTrace();
    }
}
