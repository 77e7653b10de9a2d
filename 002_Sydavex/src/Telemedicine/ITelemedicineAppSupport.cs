using Xamarin.Forms;

namespace SydaVex.Telemedicine
{
    /// <summary>
    /// The app's navigation for the call pages; each head sets its implementation on App.TelemedicineAppSupport.
    /// </summary>
    public interface ITelemedicineAppSupport
    {
        void SetNavigation(INavigation navigation);
        void GoToVideo(Page page, bool push);
        void GoBack();
    }
}
