/*
 * Shows an outgoing-call screen whose view model gets the callee message and recipient username at
 * construction; the end-call button sends a decline for that username through the app's SignalR
 * client.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sydavex.ViewModels;
using Sydavex.Helpers;

namespace Sydavex.provider.Telemedicine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Calling : BasePage
    {
        CallingInfoViewModel _vm;
        public Calling (string calleeInfo, string toUsername)
		{
			InitializeComponent ();

            // InitializeComponent must run first so the XAML-assigned binding context exists
            // before the cast.
            _vm = (CallingInfoViewModel)BindingContext;

            _vm.ToUsername = toUsername;
            _vm.CallingMessage = calleeInfo;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void btnEndCall_Clicked (object sender, EventArgs e)
        {
            // The page itself is not closed here.
            App.SignalRClient.Decline(_vm.ToUsername);
        }
    }
}
