/*
 * Runs one video call page: the constructor copies the call details into the view model that the
 * XAML creates. On appearing, the page sends a ring signal for the session and starts video in
 * Container on the main thread. On disappearing, it ends the telemedicine session.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Sydavex.provider.Telemedicine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoCall : BasePage
    {
        private Sydavex.ViewModels.VideoCallViewModel _vm;

        bool frontCamera = true;
        public VideoCall(string calleeInfo, string fromUsername, string sessionId)
        {
            InitializeComponent();
            // InitializeComponent must run first, because the XAML sets BindingContext to a
            // VideoCallViewModel; otherwise this cast fails.
            _vm = (Sydavex.ViewModels.VideoCallViewModel)BindingContext;
            _vm.SessionId = sessionId;
            _vm.FromUsername = fromUsername;
            _vm.CallingMessage = calleeInfo;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                App.TelemedicineService.SendRingSignal(_vm.SessionId);
                App.TelemedicineService.StartVideo(Container);
            });
        }

        void Button_OnClicked(object sender, EventArgs e)
        {
            App.SignalRClient.EndVideo(_vm.FromUsername);
        }

        protected override void OnDisappearing()
        {
            App.TelemedicineService.End();
            base.OnDisappearing();
        }

        void SwitchCameraClicked(object sender, EventArgs e)
        {
            App.TelemedicineService.ChangeCamera(!frontCamera);
            // The flag is flipped only after ChangeCamera receives the requested side, so it
            // tracks the current camera.
            frontCamera = !frontCamera;
        }
    }
}
