/*
 * Placeholder item; hidden Item returns "Select ..." only via this type.
 */
namespace Obvivel.Gui.Models
{
    public class NullMasColFixItem : MasColFixItem, INullItem
    {
        public new string Item => "Select ...";
    }
}
