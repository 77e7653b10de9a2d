using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MvvmValidation;
using Sydavex.services;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the sign-in screen. ValidateCommand checks the fields and then runs
    /// SignInCommand, or ShowAlertCommand with ValidationErrorsString when a field is missing.
    /// </summary>
    public class SignInViewModel : ViewModelBase
    {
        private readonly ValidationHelper _validator = new ValidationHelper();
        private string _email;
        private string _password;
        private bool _rememberMe;
        private bool _isBusy;
        private int _versionCode;
        private string _version;
        private string _versionText;
        private string _validationErrorsString;

        public RelayCommand ShowAlertCommand { get; set; }
        public RelayCommand SignInCommand { get; set; }
        public RelayCommand ValidateCommand { get; }

        public SignInViewModel()
        {
            // Starts from the saved choice, so a remembered e-mail is filled in again after a
            // restart of the app (Settings.ClearSettings reads this flag).
            _rememberMe = Settings.RememberMe;

            _validator.AddRule(nameof(Email), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(Email), "Please enter email"));
            _validator.AddRule(nameof(Password), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(Password), "Please enter password"));

            ValidateCommand = new RelayCommand(Validate);
        }

        public string Email { get => _email; set => Set(ref _email, value); }
        public string Password { get => _password; set => Set(ref _password, value); }
        public bool RememberMe { get => _rememberMe; set => Set(ref _rememberMe, value); }
        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        public int VersionCode { get => _versionCode; set => Set(ref _versionCode, value); }
        public string Version { get => _version; set => Set(ref _version, value); }
        public string VersionText { get => _versionText; set => Set(ref _versionText, value); }
        public string ValidationErrorsString { get => _validationErrorsString; set => Set(ref _validationErrorsString, value); }

        private void Validate()
        {
            var result = _validator.ValidateAll();
            ValidationErrorsString = result.ToString();

            if (result.IsValid)
            {
                SignInCommand?.Execute(null);
            }
            else
            {
                ShowAlertCommand?.Execute(null);
            }
        }
    }
}
