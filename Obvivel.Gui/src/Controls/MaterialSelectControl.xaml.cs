using System.Collections.Generic;
using System.Windows;

namespace Obvivel.Gui.Controls
{
    /// <summary>
    /// Picks one material of the open Revit project. Success is true when the dialog ended with OK;
    /// the choice is MaterialsListBox.SelectedItem.
    /// </summary>
    public partial class MaterialSelectControl : Window
    {
        public MaterialSelectControl()
        {
            InitializeComponent();
        }

        public List<string> Materials
        {
            set => MaterialsListBox.ItemsSource = value;
        }

        public bool Success { get; private set; }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            Success = true;
            Close();
        }
    }
}
