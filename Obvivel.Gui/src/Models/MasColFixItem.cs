/*
 * Item and value pair, both kept as plain strings.
 */
namespace Obvivel.Gui.Models
{
    public class MasColFixItem
    {
        public string Item { get; set; }
        public string Value { get; set; }
    }
}
