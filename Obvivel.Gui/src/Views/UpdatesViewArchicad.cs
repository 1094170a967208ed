namespace Obvivel.Gui.Views
{
    /// <summary>
    /// What's new in this version, for the ArchiCAD flavour.
    /// </summary>
    public class UpdatesViewArchicad : UpdatesView
    {
        public UpdatesViewArchicad()
        {
            NotesText.Text = NotesText.Text.Replace("Revit", "ArchiCAD");
        }
    }
}
