/*
 * Named boundary holding its layers; derives from MvvmLight's ObservableObject.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace Obvivel.Gui.Models
{
    public class Boundary : ObservableObject
    {
        public string Name { get; set; }
        public IEnumerable<Layer> Layers { get; set; }
    }
}
