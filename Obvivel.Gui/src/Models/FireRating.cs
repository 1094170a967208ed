/*
 * Fire rating entry: an FRL label, its values, and a rank.
 */
using System.Collections.Generic;

namespace Obvivel.Gui.Models
{
    public class FireRating
    {
        public string FRL { get; set; }
        public List<string> Values { get; set; }
        public int Rank { get; set; }
    }
}
