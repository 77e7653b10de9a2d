/*
 * Shows an incoming call, loads the caller's details into its view model, and answers the caller
 * through the app's SignalR client by declining or starting video.
 */
using Sydavex.ViewModels;
using SydaVex.Telemedicine;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider.Telemedicine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallReceiving : BasePage
    {
        CallReceivingViewModel _vm;

        public CallReceiving(string callerInfo, string fromUsername)
        {
            InitializeComponent();
            // This cast relies on the XAML setting a CallReceivingViewModel as BindingContext
            // during InitializeComponent. Any other type throws InvalidCastException.
            _vm = (CallReceivingViewModel)BindingContext;
            _vm.FromUsername = fromUsername;
            _vm.CallMessage = callerInfo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void btnDeclineCall_Clicked(object sender, EventArgs e)
        {
            App.SignalRClient.Decline(_vm.FromUsername);
        }

        void btnAcceptCall_Clicked(object sender, EventArgs e)
        {
            App.SignalRClient.StartVideo(_vm.FromUsername);
        }
    }
}
