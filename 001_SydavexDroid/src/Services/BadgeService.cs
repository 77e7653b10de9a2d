/*
 * Satisfies the badge count contract with a method that leaves any count unapplied.
 */
using Sydavex.Interfaces;

namespace Sydavex.Droid.Services
{
    public class BadgeService : IBadgeService
    {
        public void UpdateBadgeCount(long count)
        {
        }
    }
}
