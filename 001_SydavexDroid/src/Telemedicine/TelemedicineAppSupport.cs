using Microsoft.AppCenter.Crashes;
using SydaVex.Telemedicine;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Sydavex.Droid.Telemedicine
{
    /// <summary>
    /// Shows the call pages over the page the user was on, and takes them away again, so every call ends
    /// where it began.
    /// </summary>
    public class TelemedicineAppSupport : ITelemedicineAppSupport
    {
        private INavigation _navigation;

        // The call pages this class put on the stack, oldest first.
        private readonly List<Page> _callPages = new List<Page>();

        public void SetNavigation(INavigation navigation)
        {
            _navigation = navigation;
        }

        /// <summary>
        /// push true opens the page over the current one; false replaces the call page on top, or opens the
        /// page when no call page is showing.
        /// </summary>
        public async void GoToVideo(Page page, bool push)
        {
            try
            {
                // Pages the user left with Back are no longer ours to take away.
                _callPages.RemoveAll(p => !_navigation.NavigationStack.Contains(p));
                var top = _navigation.NavigationStack.LastOrDefault();

                if (!push && top != null && _callPages.Contains(top))
                {
                    _navigation.InsertPageBefore(page, top);
                    _callPages.Insert(_callPages.IndexOf(top), page);
                    _callPages.Remove(top);
                    await _navigation.PopAsync(false);
                }
                else
                {
                    _callPages.Add(page);
                    await _navigation.PushAsync(page);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async void GoBack()
        {
            try
            {
                _callPages.RemoveAll(p => !_navigation.NavigationStack.Contains(p));
                // Pages under the top are removed first, so only one page change shows.
                while (_callPages.Count > 1)
                {
                    _navigation.RemovePage(_callPages[0]);
                    _callPages.RemoveAt(0);
                }
                if (_callPages.Count == 1)
                {
                    var page = _callPages[0];
                    _callPages.Clear();
                    if (_navigation.NavigationStack.LastOrDefault() == page)
                    {
                        await _navigation.PopAsync();
                    }
                    else
                    {
                        _navigation.RemovePage(page);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
