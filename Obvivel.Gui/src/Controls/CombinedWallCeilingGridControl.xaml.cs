/*
 * A DataGrid whose behaviour is set from XAML through dependency properties: flags for walls,
 * ceilings, acoustic tiles, the folders tab or the solutions tab, and commands supplied by the
 * host view. A left click on a row selects it, toggles its details pane and then runs
 * UpdateTypeForCombinedGridCommand with IsForCeiling. A right click selects the row and runs the
 * same command without touching the details. The "+"/"-" row button toggles details on its own,
 * and the delete menu item asks for confirmation before calling into the MainViewModel that must
 * be the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;


namespace Obvivel.Gui.Controls
{
    /// <summary>
    ///     Interaction logic for CombinedWallCeilingGridControl.xaml
    /// </summary>
    public partial class CombinedWallCeilingGridControl : DataGrid
    {
        #region Fields

        /// <summary>
        /// Defaults to false. It is the argument passed to UpdateTypeForCombinedGridCommand, and
        /// together with IsForAcousticTiles it decides the flag passed when deleting.
        /// </summary>
        public static readonly DependencyProperty IsForCeilingProperty = DependencyProperty.Register("IsForCeiling", typeof(bool), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsForAcousticTilesProperty = DependencyProperty.Register("IsForAcousticTiles", typeof(bool), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(false));

        /// <summary>
        /// Unlike the other flags this defaults to true, so a grid with no flags set in XAML is a
        /// wall grid.
        /// </summary>
        public static readonly DependencyProperty IsForWallProperty = DependencyProperty.Register("IsForWall", typeof(bool), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsForFoldersTabProperty = DependencyProperty.Register("IsForFoldersTab", typeof(bool), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsForSolutionsTabProperty = DependencyProperty.Register("IsForSolutionsTab", typeof(bool), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(false));

        /// <summary>
        /// Command properties default to null. The mouse handlers execute
        /// UpdateTypeForCombinedGridCommand directly, so it has to be bound before a row is
        /// clicked.
        /// </summary>
        public static readonly DependencyProperty DrawCommandProperty = DependencyProperty.Register("DrawCommand", typeof(ICommand), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SaveToArchicadCommandProperty = DependencyProperty.Register("SaveToArchicadCommand", typeof(ICommand), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SaveToFolderCommandProperty = DependencyProperty.Register("SaveToFolderCommand", typeof(ICommand), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(null));

        public static readonly DependencyProperty UpdateTypeForCombinedGridCommandProperty = DependencyProperty.Register("UpdateTypeForCombinedGridCommand", typeof(ICommand), typeof(CombinedWallCeilingGridControl), new PropertyMetadata(null));
        #endregion

        public CombinedWallCeilingGridControl()
        {
            InitializeComponent();
        }

        #region Properties

        public bool IsForCeiling
        {
            get => (bool)GetValue(IsForCeilingProperty);
            set => SetValue(IsForCeilingProperty, value);
        }

        public bool IsForAcousticTiles
        {
            get => (bool)GetValue(IsForAcousticTilesProperty);
            set => SetValue(IsForAcousticTilesProperty, value);
        }

        public bool IsForWall
        {
            get => (bool)GetValue(IsForWallProperty);
            set => SetValue(IsForWallProperty, value);
        }

        public bool IsForFoldersTab
        {
            get => (bool)GetValue(IsForFoldersTabProperty);
            set => SetValue(IsForFoldersTabProperty, value);
        }

        public bool IsForSolutionsTab
        {
            get => (bool)GetValue(IsForSolutionsTabProperty);
            set => SetValue(IsForSolutionsTabProperty, value);
        }

        public ICommand DrawCommand
        {
            get => (ICommand)GetValue(DrawCommandProperty);
            set => SetValue(DrawCommandProperty, value);
        }

        public ICommand SaveToArchicadCommand
        {
            get => (ICommand)GetValue(SaveToArchicadCommandProperty);
            set => SetValue(SaveToArchicadCommandProperty, value);
        }

        public ICommand SaveToFolderCommand
        {
            get => (ICommand)GetValue(SaveToFolderCommandProperty);
            set => SetValue(SaveToFolderCommandProperty, value);
        }

        public ICommand UpdateTypeForCombinedGridCommand
        {
            get => (ICommand)GetValue(UpdateTypeForCombinedGridCommandProperty);
            set => SetValue(UpdateTypeForCombinedGridCommandProperty, value);
        }

        /// <summary>
        /// Reads Globals.IsForArchicad on every get. The setter discards the value, so assigning
        /// this property changes nothing.
        /// </summary>
        public bool IsForArchicad
        {
            get => Globals.IsForArchicad;

            set { }
        }
        #endregion

        #region Events

        private void DeleteMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an OK result goes on to delete. Cancel, or closing the box, leaves the folder
            // as it is.
            if (MessageBox.Show("Are you sure you want to delete this wall/ceiling from this folder? Note that the wall/ceiling may still show if it is in any of the subfolders.", "Delete Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                return;
            }

            var viewModel = (MainViewModel)DataContext;
            // Acoustic tiles are deleted as ceilings, so true is passed when either IsForCeiling
            // or IsForAcousticTiles is set.
            viewModel.DeleteSelectedWallFromFolder(IsForCeiling || IsForAcousticTiles);
            // Runs after the delete so the grid no longer lists the removed item.
            viewModel.RefreshDataGrid.Execute(null);
        }

        /// <summary>
        /// The button text holds the state: "+" means collapsed, so a click shows the details and
        /// sets "-". Any other text collapses the details and resets it to "+".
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
            // Walks up from the clicked element to its row. Clicks on headers or empty space give
            // null and are ignored.
            var row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null)
            {
                return;
            }

            ((DataGrid)sender).SelectedItem = row.Item;

            // Flips the details on every left click on a row, whatever the "+"/"-" button
            // currently shows.
            if (row.DetailsVisibility == Visibility.Collapsed)
            {
                row.DetailsVisibility = Visibility.Visible;
            }
            else
            {
                row.DetailsVisibility = Visibility.Collapsed;
            }

            // Runs after SelectedItem has been set to the clicked row, so the command sees the new
            // selection.
            UpdateTypeForCombinedGridCommand.Execute(IsForCeiling);
        }

        /// <summary>
        /// A right click selects the row under the pointer and runs the same command as a left
        /// click, but leaves the details pane unchanged.
        /// </summary>
        private void DataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
            if (row == null)
            {
                return;
            }

            ((DataGrid)sender).SelectedItem = row.Item;

            UpdateTypeForCombinedGridCommand.Execute(IsForCeiling);
        }

        #endregion
    }
}
