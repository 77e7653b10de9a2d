/*
 * Page variant that switches the app-wide Android soft-input mode to Resize, so the window shrinks
 * for the keyboard instead of panning.
 */
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Sydavex
{
    public class ResizeKeyboardPage : BasePage
    {
        public ResizeKeyboardPage()
        {
            try
            {
                // This runs after BasePage's constructor has set Pan, so Resize is the mode that
                // stays in effect.
                if (Device.RuntimePlatform == "Android")
                    Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
