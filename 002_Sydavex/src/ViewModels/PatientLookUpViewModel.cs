using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MvvmValidation;
using Sydavex.services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// View model of the Dashboard. ValidateCommand checks the patient's name and then runs
    /// SearchCommand, or ShowAlertCommand with ValidationErrorsString; the home summary fills the
    /// button texts and the badge counts.
    /// </summary>
    public class PatientLookUpViewModel : ViewModelBase
    {
        private readonly ValidationHelper _validator = new ValidationHelper();
        private string _patientName;
        private bool _loadScreen;
        private string _validationErrorsString;
        private string _totalUnreadNotificationsText;
        private string _totalUnreadMessagesCount;
        private long _iconBadgeValue;
        private string _messageLblText = "Unread Messages";
        private string _pendingLabResultLblText = "Pending Results";

        public RelayCommand ShowAlertCommand { get; set; }
        public RelayCommand SearchCommand { get; set; }
        public RelayCommand ValidateCommand { get; }

        public PatientLookUpViewModel()
        {
            _validator.AddRule(nameof(PatientName), () => RuleResult.Assert(!string.IsNullOrWhiteSpace(PatientName), "Please enter patient's name"));

            ValidateCommand = new RelayCommand(async () => await ValidateAsync());
        }

        public string PatientName { get => _patientName; set => Set(ref _patientName, value); }
        public bool LoadScreen { get => _loadScreen; set => Set(ref _loadScreen, value); }
        public string ValidationErrorsString { get => _validationErrorsString; set => Set(ref _validationErrorsString, value); }
        public string TotalUnreadNotificationsText { get => _totalUnreadNotificationsText; set => Set(ref _totalUnreadNotificationsText, value); }
        public string TotalUnreadMessagesCount { get => _totalUnreadMessagesCount; set => Set(ref _totalUnreadMessagesCount, value); }
        public long IconBadgeValue { get => _iconBadgeValue; set => Set(ref _iconBadgeValue, value); }
        public string MessageLblText { get => _messageLblText; set => Set(ref _messageLblText, value); }
        public string PendingLabResultLblText { get => _pendingLabResultLblText; set => Set(ref _pendingLabResultLblText, value); }

        public Task ValidateAsync()
        {
            var result = _validator.ValidateAll();
            ValidationErrorsString = result.ToString();

            if (result.IsValid)
            {
                SearchCommand?.Execute(null);
            }
            else
            {
                ShowAlertCommand?.Execute(null);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on a pool thread (Dashboard.OnAppearing), so the texts are set on the main thread,
        /// before the badge code that Dashboard queues after it. No unread notification gives an
        /// empty badge text, which leaves the toolbar item without a badge.
        /// </summary>
        public async Task GetProviderHomeSummaryInfo()
        {
            var summary = await App.SydavexApi.GetProviderHomeSummaryInfo(Settings.Token);

            Device.BeginInvokeOnMainThread(() =>
            {
                TotalUnreadNotificationsText = summary.TotalUnreadNotifications > 0 ? summary.TotalUnreadNotifications.ToString() : string.Empty;
                TotalUnreadMessagesCount = summary.TotalUnreadMessages.ToString();
                IconBadgeValue = summary.TotalUnreadNotifications + summary.TotalUnreadMessages;
                MessageLblText = "Unread Messages (" + summary.TotalUnreadMessages + ")";
                PendingLabResultLblText = "Pending Results (" + summary.TotalPendingLabResults + ")";
            });
        }
    }
}
