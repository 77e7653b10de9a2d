/*
 * Message folders numbered from 0, so the default value is Inbox.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum MessagesType
    {
        [Description("Inbox")]
        Inbox = 0,
        [Description("Sent")]
        Sent = 1,
        [Description("Archive")]
        Archive = 2,
    }
}
