namespace Sydavex.Models
{
    /// <summary>
    /// A menu entry; Icon is an image file name.
    /// </summary>
    public class ListItem
    {
        public int MenuId { get; set; }
        public string MenuText { get; set; }
        public string Icon { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Body of the save call; the app never saves answers, so no field is sent.
    /// </summary>
    public class SaveQuestionnaireRequestModel
    {
    }
}
