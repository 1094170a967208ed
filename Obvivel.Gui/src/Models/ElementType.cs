/*
 * The two kinds of element that IWallService.GetElementType can report for a wall.
 */
namespace Obvivel.Gui.Models
{
    public enum ElementType
    {
        Wall,
        Ceiling
    }
}
