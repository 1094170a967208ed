/*
 * A plain record of one Archicad layer's settings, with settable properties and no validation or
 * logic.
 */
namespace Obvivel.Gui.Models
{
    public class ArchicadLayer
    {
        public int layerIndex { get; set; }
        public string name { get; set; }
        public double fillThickness { get; set; }
        public int lineType { get; set; }
        public int pen { get; set; }
        public int endFacePen { get; set; }
        public string bits { get; set; }
    }
}
