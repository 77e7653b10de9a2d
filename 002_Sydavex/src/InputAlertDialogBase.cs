/*
 * A popup on a 40%-opaque black backdrop that wraps a given view and offers PageClosedTask for
 * awaiting a T result. The task finishes when someone completes the exposed source. Back presses
 * and background taps leave the page open.
 */
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex
{
    public class InputAlertDialogBase<T> : PopupPage
    {
        public Task<T> PageClosedTask => PageClosedTaskCompletionSource.Task;

        public TaskCompletionSource<T> PageClosedTaskCompletionSource { get; set; }

        public InputAlertDialogBase(View contentBody)
        {
            PageClosedTaskCompletionSource = new TaskCompletionSource<T>();
            Content = contentBody;
            BackgroundColor = new Color(0, 0, 0, 0.4);
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
