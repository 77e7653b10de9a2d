/*
 * Share request states numbered 1 to 4, each with a Description label; 0 names none.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum EhrShareStatus
    {
        [Description("Pending Access")]
        PendingAccess = 1,
        [Description("Granted")]
        Granted = 2,
        [Description("Denied")]
        Denied = 3,
        [Description("Expired")]
        Expired = 4
    }
}
