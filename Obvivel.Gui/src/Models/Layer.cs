/*
 * Single boundary layer with name, function, material and numeric thickness.
 */
using GalaSoft.MvvmLight;

namespace Obvivel.Gui.Models
{
    public class Layer : ObservableObject
    {
        public string Name { get; set; }
        public string Function { get; set; }
        public string Material { get; set; }
        public double Thickness { get; set; }
    }
}
