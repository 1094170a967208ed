/*
 * Holds answers for class, stories and framing, plus a results title and recommendation strings
 * keyed by name.
 */
using System.Collections.Generic;

namespace Obvivel.Gui.Models
{
    public class SolutionAnswers
    {
        public string Class { get; set; }
        public string Stories { get; set; }
        public string Framing { get; set; }

        public string ResultsTitle { get; set; }
        public IDictionary<string, string> Recommendations { get; set; }
    }
}
