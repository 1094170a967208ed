using System.Windows.Controls;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Maps the standard material names to materials of the open Revit project (Revit only).
    /// </summary>
    public partial class MaterialsReplacementView : UserControl
    {
        public MaterialsReplacementView()
        {
            InitializeComponent();
        }
    }
}
