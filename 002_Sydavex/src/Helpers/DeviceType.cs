/*
 * Names the device platforms 1 to 3, each with a Description label.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum DeviceType
    {
        [Description("IOS")]
        IOS = 1,
        [Description("Android")]
        Android = 2,
        [Description("UWP")]
        UWP = 3,
    }
}
