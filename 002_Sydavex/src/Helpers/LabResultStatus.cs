/*
 * Lab result review state; 0 is PendingReview, so the default value means pending.
 */
using System.ComponentModel;
namespace Sydavex.Helpers
{
    public enum LabResultStatus
    {
        [Description("Pending Review")]
        PendingReview = 0,
        [Description("Reviewed")]
        Reviewed = 1,
    }
}
