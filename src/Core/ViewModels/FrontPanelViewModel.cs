using System;
using Cirrious.MvvmCross.ViewModels;

namespace ControlSoftware.Core.ViewModels
{
    public class FrontPanelViewModel : MvxViewModel
    {
        /// <summary>
        /// Asks the view to clear every lit button and release the keys still held.
        /// </summary>
        public event EventHandler ClearButtonPresses;
    }
}
