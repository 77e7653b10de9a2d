/*
 * Sets the font size of the nine tab header buttons on the Messages page for a chosen tab index;
 * each branch of UpdateTabs writes all nine buttons in one chained assignment.
 */
using System;
using Sydavex.ViewModels;
using Xamarin.Forms;
using Sydavex.Models;

using XLabs.Platform.Services;
using XLabs.Platform.Device;
using XLabs.Ioc;


using Plugin.Connectivity;
using XLabs.Platform.Services.IO;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Sydavex.Interfaces;

namespace Sydavex.provider
{
    public partial class Messages : BasePage
    {
        MessagesViewModel viewModel;

        /// <summary>
        /// Index 0 is Inbox, 1 is Sent and any other value counts as Archive. Each tab has its own
        /// set of three header buttons, so all nine buttons are set.
        /// </summary>
        private void UpdateTabs(int index)
        {
            if (index == 0)
            {
                // A chained assignment runs right to left, so the 10.0 at its end reaches every
                // button named; this branch lists the Inbox buttons first.
                btnTabInboxI.FontSize = btnTabSentS.FontSize = btnTabArchiveA.FontSize
                 = btnTabInboxS.FontSize = btnTabSentA.FontSize = btnTabArchiveS.FontSize
                 = btnTabInboxA.FontSize = btnTabSentI.FontSize = btnTabArchiveI.FontSize = 10.0;
            }
            else if (index == 1)
            {
                // The same nine buttons get 10.0 here, listed with the Sent buttons first.
                btnTabSentI.FontSize = btnTabInboxA.FontSize = btnTabArchiveS.FontSize
                 = btnTabSentS.FontSize = btnTabInboxS.FontSize = btnTabArchiveA.FontSize
                 = btnTabArchiveI.FontSize = btnTabInboxI.FontSize = btnTabSentA.FontSize = 10.0;
            }
            else
            {
                // Reached for index 2 and also for any other value, such as -1 or 5; the Archive
                // buttons lead the list.
                btnTabArchiveI.FontSize = btnTabSentA.FontSize = btnTabInboxS.FontSize
                 = btnTabArchiveS.FontSize = btnTabSentS.FontSize = btnTabInboxA.FontSize
                 = btnTabInboxI.FontSize = btnTabSentI.FontSize = btnTabArchiveA.FontSize = 10.0;
            }
        }
    }
}
