using System.Threading.Tasks;
using Cirrious.MvvmCross.ViewModels;

namespace ControlSoftware.Core.Services.Popups
{
    public interface IInteractionService
    {
        bool TrySelectSingleFileLoad(ref string filename, string initialDirectory, string title, string filter = "");

        bool TrySelectSingleFileSave(ref string filename, string initialDirectory, string title, string filter = "");

        Task<bool> DisplayMessageAsync(string title, string message, string affimativeText, string negativeText);

        Task<bool?> DisplayMessageWithCancelAsync(string title, string message, string affimativeText, string negativeText, string cancelText);

        Task<bool> DisplayDialogAsync(MvxViewModel vm, string title, string affimativeText, string negativeText);

        Task<string> TryRequestHostAddressAsync(string host);

        bool TryRequestImageFileLoad(out string filename, string filter = "");

        bool TryRequestImageFileStore(ref string filename, string filter);
    }
}
