/*
 * Placeholder FireRating; its hidden FRL shows "Select ..." only through this type.
 */
namespace Obvivel.Gui.Models
{
    public class NullFireRating : FireRating, INullItem
    {
        public new string FRL => "Select ...";
    }
}
