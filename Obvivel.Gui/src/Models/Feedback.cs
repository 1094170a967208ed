/*
 * Holds five free-text feedback answers, from needs and ease through comments.
 */
namespace Obvivel.Gui.Models
{
    public class Feedback
    {
        public string Needs { get; set; }
        public string Ease { get; set; }
        public string Quality { get; set; }
        public string Source { get; set; }
        public string Comments { get; set; }
    }
}
