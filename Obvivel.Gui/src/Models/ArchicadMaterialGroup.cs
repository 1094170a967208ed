/*
 * Groups three untyped values: building material, material and fill.
 */
namespace Obvivel.Gui.Models
{
    public class ArchicadMaterialGroup
    {
        public object BuildingMaterial { get; set; }

        public object Material { get; set; }

        public object Fill { get; set; }
    }
}
