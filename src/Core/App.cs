using Cirrious.MvvmCross.ViewModels;
using ControlSoftware.Core.ViewModels;

namespace ControlSoftware.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            RegisterAppStart<MainViewModel>();
        }
    }
}
