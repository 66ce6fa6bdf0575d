// Stand-in for the MvvmCross 3 library (Cirrious.MvvmCross.ViewModels): only the members that
// ControlSoftware calls.
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Wpf.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Names the view model that the app shows first.
        /// </summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : MvxViewModel, new()
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : MvxViewModel, new()
    {
        public void Start()
        {
            Mvx.Resolve<IMvxWpfViewPresenter>().Show(new TViewModel());
        }
    }
}
