/*
 * Shows and hides the shared AndHUD loading indicator and brief toast messages. Each call queues
 * its work on the main thread, so the catch blocks only see failures raised while queuing, not
 * those from the action that runs later; caught exceptions go to the App through MessagingCenter
 * under 'LogException'.
 */
using Android.Content;
using AndroidHUD;
using Sydavex.Interfaces;
using System;
using Xamarin.Forms;

namespace Sydavex.Droid.Services
{
    public class ProgressService : IProgressService
	{
		public void Hide()
		{
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AndHUD.Shared.Dismiss();
                });
            }
            catch (Exception ex)
            {
                // Casting Application.Current to App throws if the running application is another
                // type, and that exception leaves this method.
                App app = (App)Xamarin.Forms.Application.Current;
                MessagingCenter.Send(app, "LogException", ex);
            }

        }
        
		public void Show(string title = "Loading")
		{
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Forms.Context is read when the queued action runs, so the indicator attaches
                    // to whatever context Forms holds at that time.
                    AndHUD.Shared.Show(Forms.Context, title, -1, AndroidHUD.MaskType.Clear);
                });
            }
            catch (Exception ex)
            {
                App app = (App)Xamarin.Forms.Application.Current;
                MessagingCenter.Send(app, "LogException", ex);
            }



        }

        public void ShowToast(string title = "An error has occured.Please try again later.")
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The notice hides itself after two seconds; false shows it off-centre rather
                    // than in the middle of the screen.
                    AndHUD.Shared.ShowToast(Forms.Context, title, AndroidHUD.MaskType.Clear, TimeSpan.FromSeconds(2), false);
                });
            }
            catch (Exception ex)
            {
                App app = (App)Xamarin.Forms.Application.Current;
                MessagingCenter.Send(app, "LogException", ex);
            }


        }

    }
}
