/*
 * Holds one composite: its name, layers, index, thickness, ceiling and drawing flags, and the
 * Obvivel property values attached to it.
 */
using System.Collections.Generic;

namespace Obvivel.Gui.Models
{
    public class ArchicadComposite
    {
        public string name { get; set; }
        public List<ArchicadLayer> layers { get; set; }

        public int index { get; set; }

        public double thickness { get; set; }

        public bool isCeilingType { get; set; }

        public bool isDrawing { get; set; }
        public ArchicadElementProperties elementProperties { get; set; }
    }
}
