namespace Obvivel.Gui.Models
{
    /// <summary>
    /// Marks the "Select ..." placeholder entries of the filter lists.
    /// </summary>
    public interface INullItem
    {
    }
}
