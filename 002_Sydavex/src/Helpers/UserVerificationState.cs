/*
 * Account verification states numbered 1 to 6, without Description labels.
 */
namespace Sydavex.Helpers
{
    public enum UserVerificationState
    {
        Confirmed = 1,
        EmailPending = 2,
        EmailFailed = 3,
        IdentityPending = 4,
        IdentityFailed = 5,
        AccountDisabled = 6,
    }
}
