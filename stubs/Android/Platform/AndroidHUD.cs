// Stands in for AndroidHUD (AndHUD): one HUD dialog at a time, a spinner with a status or a toast that goes
// away after its timeout. The device shows it on its screen and keeps touches off the page while a mask is up.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear = 2, Black = 3 }

    public class AndHUD
    {
        static AndHUD _shared;
        Timer _timer;
        int _shown;

        public static AndHUD Shared => _shared ?? (_shared = new AndHUD());

        /// <summary>The text of the dialog shown, or null when none is.</summary>
        public string CurrentStatus { get; private set; }
        public bool IsToast { get; private set; }
        public MaskType CurrentMask { get; private set; }

        /// <summary>Every toast shown, oldest first.</summary>
        public List<string> Toasts { get; } = new List<string>();

        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
        {
            Open(status ?? "", false, maskType, timeout);
        }

        public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, bool centered = true, Action clickCallback = null, Action cancelCallback = null)
        {
            Toasts.Add(status);
            Open(status, true, maskType, timeout ?? TimeSpan.FromSeconds(2));
        }

        public void Dismiss(Context context = null)
        {
            _timer?.Dispose();
            _timer = null;
            CurrentStatus = null;
            IsToast = false;
        }

        void Open(string status, bool toast, MaskType mask, TimeSpan? timeout)
        {
            Dismiss();
            CurrentStatus = status;
            IsToast = toast;
            CurrentMask = mask;
            var shown = ++_shown;
            if (timeout.HasValue)
            {
                var loop = SynchronizationContext.Current ?? new SynchronizationContext();
                _timer = new Timer(_ => loop.Post(__ =>
                {
                    if (shown == _shown)
                        Dismiss();
                }, null), null, timeout.Value, Timeout.InfiniteTimeSpan);
            }
        }
    }
}
