/*
 * Platform hook to show a file from its path and base64 content, returning a bool.
 */
namespace Sydavex.Interfaces
{
    public interface IFileViewer
    {
        bool ShowFileFromLocal(string fullPath, string base64string);
    }
}
