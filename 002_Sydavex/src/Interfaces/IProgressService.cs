/*
 * Shows or hides a progress indicator and shows toasts, with default message texts.
 */
namespace Sydavex.Interfaces
{
    public interface IProgressService
    {
        void Show(string title = "Loading");
        void Hide();
        void ShowToast(string title= "An error has occured.Please try again later.");
    }
}
