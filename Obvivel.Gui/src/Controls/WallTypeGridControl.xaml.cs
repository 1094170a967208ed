/*
 * A DataGrid for type rows that shows or hides row details in two ways. A "+"/"-" button switches
 * the details and its own text, and a left click anywhere on a row flips them. It changes no
 * selection and runs no commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Obvivel.Gui.Controls
{
    /// <summary>
    /// Interaction logic for WallTypeGridControl.xaml
    /// </summary>
    public partial class WallTypeGridControl : DataGrid
    {
        public WallTypeGridControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button text is the state: "+" expands and becomes "-", and any other text collapses
        /// and becomes "+".
        /// </summary>
        private void HandleExpandCollapseForRow(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            DataGridRow row = DataGridRow.GetRowContainingElement(button);
            if (button != null
                && "+" == button.Content.ToString())
            {
                row.DetailsVisibility = Visibility.Visible;
                button.Content = "-";
            }
            else
            {
                row.DetailsVisibility = Visibility.Collapsed;
                button.Content = "+";
            }
        }

        private void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks that land outside a row give null and leave everything unchanged.
            var row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null)
            {
                return;
            }

            if (row.DetailsVisibility == Visibility.Collapsed)
            {
                row.DetailsVisibility = Visibility.Visible;
            }
            else
            {
                row.DetailsVisibility = Visibility.Collapsed;
            }
        }
    }
}
