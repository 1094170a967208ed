/*
 * Dialog for picking a folder, driven by a MainViewModel taken from its DataContext. The tree is
 * filled from the view model's folders only when a wall is selected. F2 puts the tree into
 * text-edit mode, and OK saves and closes only once both a wall and a folder are chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for FolderSelection.xaml
    /// </summary>
    public partial class FolderSelection : Window
    {
        public FolderSelection()
        {
            InitializeComponent();
            MainViewModel viewModel = (MainViewModel)this.DataContext;
            if (viewModel.SelectedWall != null)
            {
                TreeViewHelper.PopulateTreeView(viewModel.Folders, FolderSelectionTreeView);
            }
        }
        
        private void Folders_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {           
                TreeViewHelper.ChangeTextBoxVisibilityForEdit(FolderSelectionTreeView);
            }
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel viewModel = (MainViewModel)this.DataContext;
            if (viewModel.SelectedWall != null)
            {
                // Guid.Empty means no folder is selected, so OK does nothing and the window stays
                // open.
                if (viewModel.SelectedFolderGuid != Guid.Empty)
                {
                    viewModel.SaveToFolderSelectionCommand.Execute(null);
                    this.Close();
                }
            }
        }
    }
}
