using GalaSoft.MvvmLight.Ioc;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// Hands out the view models that outlive a page, such as the sign-in view model that
    /// LoginScreen, Settings and the sign-out code share.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            if (!SimpleIoc.Default.IsRegistered<SignInViewModel>())
            {
                SimpleIoc.Default.Register<SignInViewModel>();
            }
        }

        public SignInViewModel SignInViewModel
        {
            get
            {
                return SimpleIoc.Default.GetInstance<SignInViewModel>();
            }
        }
    }
}
