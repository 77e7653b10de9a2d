/*
 * Platform hook that takes a long count for the badge.
 */
namespace Sydavex.Interfaces
{
    public interface IBadgeService
    {
        void UpdateBadgeCount(long count);
    }
}
