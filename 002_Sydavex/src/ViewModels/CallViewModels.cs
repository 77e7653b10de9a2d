using GalaSoft.MvvmLight;

namespace Sydavex.ViewModels
{
    /// <summary>
    /// The caller's page while the other user is rung. The page sets the values after binding,
    /// so each raises PropertyChanged.
    /// </summary>
    public class CallingInfoViewModel : ViewModelBase
    {
        private string _toUsername;
        private string _callingMessage;

        public string ToUsername { get => _toUsername; set => Set(ref _toUsername, value); }
        public string CallingMessage { get => _callingMessage; set => Set(ref _callingMessage, value); }
    }

    /// <summary>
    /// The callee's page with the caller's message.
    /// </summary>
    public class CallReceivingViewModel : ViewModelBase
    {
        private string _fromUsername;
        private string _callMessage;

        public string FromUsername { get => _fromUsername; set => Set(ref _fromUsername, value); }
        public string CallMessage { get => _callMessage; set => Set(ref _callMessage, value); }
    }

    /// <summary>
    /// The video page of an accepted call; FromUsername is the other user.
    /// </summary>
    public class VideoCallViewModel : ViewModelBase
    {
        private string _sessionId;
        private string _fromUsername;
        private string _callingMessage;

        public string SessionId { get => _sessionId; set => Set(ref _sessionId, value); }
        public string FromUsername { get => _fromUsername; set => Set(ref _fromUsername, value); }
        public string CallingMessage { get => _callingMessage; set => Set(ref _callingMessage, value); }
    }
}
