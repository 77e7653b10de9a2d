// Stands in for the device's video engine: it keeps the session, the video container and the camera, and
// shows them in the container as a line of text where the video would be.
using SydaVex.Telemedicine;
using Xamarin.Forms;

namespace Sydavex.Droid.Telemedicine
{
    public class TelemedicineService : ITelemedicineService
    {
        private Label _view;

        public bool IsInitialized { get; private set; }
        public string SessionId { get; private set; }
        public Layout<View> Container { get; private set; }
        public bool FrontCamera { get; private set; } = true;
        public bool InCall { get; private set; }

        public void Init()
        {
            IsInitialized = true;
        }

        public void SendRingSignal(string sessionId)
        {
            SessionId = sessionId;
        }

        public void StartVideo(Layout<View> container)
        {
            Container = container;
            InCall = true;
            FrontCamera = true;
            _view = new Label { StyleId = "video" };
            container.Children.Add(_view);
            Show();
        }

        public void ChangeCamera(bool frontCamera)
        {
            FrontCamera = frontCamera;
            Show();
        }

        public void End()
        {
            // The hang-up and the page closing both end the call; the second call finds nothing to end.
            if (!InCall)
            {
                return;
            }
            InCall = false;
            Show();
            SessionId = null;
        }

        private void Show()
        {
            if (_view != null)
            {
                _view.Text = InCall ? "Video session " + SessionId + ", " + (FrontCamera ? "front" : "back") + " camera" : "Video session " + SessionId + " ended";
            }
        }
    }
}
