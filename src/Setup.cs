/*
 * Configures MvvmCross for the WPF host. It is built with the UI dispatcher and a view presenter.
 * Its hooks then register the platform implementations behind the Core service interfaces, supply
 * the Core App as the application, and provide the trace sink. The registrations run in the
 * first-chance stage, so Core code resolving these interfaces during startup finds them.
 */
using System.Windows.Threading;
using ControlSoftware.Core;
using ControlSoftware.Core.Devices;
using ControlSoftware.Core.Networking;
using ControlSoftware.Core.Services;
using ControlSoftware.Core.Services.Popups;
using ControlSoftware.Core.Stores.FileIO;
using ControlSoftware.WPF.Devices;
using ControlSoftware.WPF.Networking;
using ControlSoftware.WPF.Services;
using ControlSoftware.WPF.Services.Popups;
using ControlSoftware.WPF.Stores.FileIO;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Wpf.Platform;
using Cirrious.MvvmCross.Wpf.Views;

namespace ControlSoftware.WPF
{
    public class Setup : MvxWpfSetup
    {
        public Setup(Dispatcher dispatcher, IMvxWpfViewPresenter presenter)
            : base(dispatcher, presenter)
        {
        }

        /// <summary>
        /// Registers the platform services under their Core interfaces; each resolve of a
        /// connection gives a new one.
        /// </summary>
        protected override void InitializeFirstChance()
        {
            // Each service instance is created here, at registration time, and that one object is
            // shared by every resolve for the rest of the run.
            Mvx.RegisterSingleton<IApplicationService>(new ApplicationService());
            Mvx.RegisterSingleton<IAutoDiscoveryService>(new AutoDiscoveryService());
            Mvx.RegisterSingleton<IInteractionService>(new InteractionService());
            Mvx.RegisterSingleton<IFileStore>(new FileStore());
            Mvx.RegisterSingleton<ILogoConverter>(new LogoConverter());
            Mvx.RegisterSingleton<IStillConverter>(new StillConverter());
            // A factory is registered instead of an instance, so callers that each need their own
            // link (for example, two devices on separate sockets) never share connection state.
            Mvx.RegisterType<IEthernetConnection>(() => new EthernetConnection());
            Mvx.RegisterType<ISerialConnection>(() => new SerialConnection());
        }

        /// <summary>
        /// Hands MvvmCross the cross-platform application, which decides the first view model to
        /// show.
        /// </summary>
        protected override IMvxApplication CreateApp()
        {
            return new Core.App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            // Routes MvvmCross trace output to this trace implementation.
            return new DebugTrace();
        }
    }
}
