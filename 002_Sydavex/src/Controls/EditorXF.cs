using Xamarin.Forms;

namespace Sydavex
{
    /// <summary>
    /// Editor drawn by the Android BorderlessEditorRenderer without its underline.
    /// </summary>
    public class EditorXF : Editor
    {
    }
}
