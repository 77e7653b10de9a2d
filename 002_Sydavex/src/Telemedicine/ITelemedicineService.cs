using Xamarin.Forms;

namespace SydaVex.Telemedicine
{
    /// <summary>
    /// The video engine of the platform; each head sets its implementation on App.TelemedicineService.
    /// </summary>
    public interface ITelemedicineService
    {
        void Init();
        void SendRingSignal(string sessionId);
        void StartVideo(Layout<View> container);
        void End();
        void ChangeCamera(bool frontCamera);
    }
}
