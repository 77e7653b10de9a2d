/*
 * Read-only platform facts: package name, version name and code, screen width and height.
 */
namespace Sydavex.Interfaces
{
    public interface IInfoService
    {
        string PackageName { get; }

        string AppVersionName { get; }
        int AppVersionCode { get; }

        double DeviceScreenWidth { get; }

        double DeviceScreenHeight { get; }
    }
}
