/*
 * Code-behind for the main window, linking the XAML controls to the MainViewModel taken from
 * DataContext. Folder commands call the view model first, then rebuild the folder tree through
 * TreeViewHelper and refresh the data grid, so the tree always mirrors _vm.Folders. Tab and filter
 * events are routed to view model methods, and the remove-filter button invokes one by name
 * through reflection. A five-page wizard is driven by toggling breadcrumb and page visibility. Its
 * radio buttons store their Tag in BuildingClass, Stories or Framing, the Next buttons check that
 * value is non-empty, and a double-click stores the value and advances in one step.
 */
#region

using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;
using Obvivel.Gui.Utilities.Messages;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace Obvivel.Gui.Views
{
    /// <summary>
    ///     Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        #region Fields

        /// <summary>
        /// View model read from DataContext in the constructor; every handler below dereferences it
        /// without a null check.
        /// </summary>
        private MainViewModel _vm;

        #endregion

        #region CTor

        /// <summary>
        ///     Default CTor.
        /// </summary>
        public MainView()
        {
            // Must run first: the dataSource resource, the named controls such as
            // CustomIndexUpDown, and any DataContext set in XAML only exist after it.
            InitializeComponent();

            // Send a message that the CollectionViewSource object
            // defined in the XAML file should be retrieved.
            // The viewmodel code will absorb this message and modify the Filter method.
            Messenger.Default.Send(new ViewCollectionViewSourceMessageToken
            {
                DataSource = (CollectionViewSource) Resources["dataSource"]
            });

            // A DataContext of another type throws InvalidCastException here, and a missing one
            // leaves _vm null. It has to be assigned before the next two calls, because they and
            // the handlers they register use it.
            _vm = (MainViewModel) DataContext;

            // Registers the rename callback and builds the folder tree once at startup.
            InitializeFolderTabData();

            RegisterClassHandlers();
            // When the global version value is 22, the up-down's maximum is raised to 32766;
            // otherwise the limit set in XAML stays.
            if (Globals.ArchicadVersion == 22)
            {
                CustomIndexUpDown.Maximum = 32766;
            }

        }

        #endregion

        #region Event Handling

        /// <summary>
        ///     Shutdown the Application.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // If the user closes the window using the X button
            // make sure we shut down.
            base.OnClosed(e);
            // Ends the whole process, so other open windows such as the options dialog do not keep
            // it alive.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Hands the link to the operating system's default handler, and marks the event handled so
        /// the window does not navigate itself.
        /// </summary>
        private void OnNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the options window closes, so the setting read afterwards
            // already holds any change made there.
            var options = new OptionsView();
            options.ShowDialog();
            _vm.IsExportButtonSettingSelected = Properties.Settings.Default.ShowExportButton;
        }

        private void Draw_OnClick(object sender, RoutedEventArgs e)
        {
            // The window is minimized only when the auto-minimize setting is on; otherwise the
            // click leaves the window alone.
            if (Properties.Settings.Default.IsAutoMinimize)
            {
                WindowState = WindowState.Minimized;
            }
        }

        #endregion

        #region Folder methods

        /// <summary>
        /// Matches the delegate type of TreeViewHelper.MethodToCallForRename and always returns
        /// true. Both the main tree and the folder selection window's tree are rebuilt, so the new
        /// name appears in each.
        /// </summary>
        public bool RenameFolder(Guid folderGuid, string renameTo)
        {
            _vm.RenameFolder(folderGuid, renameTo);
            RefreshFolderTab();
            RefreshFolderSelectionTree();
            return true;
        }

        /// <summary>
        /// The folder of the tree's selected item (a right click selects it), or null.
        /// </summary>
        private Guid? SelectedTreeFolder()
        {
            // Gives null when nothing is selected or when the selected item's Tag is not a Guid.
            return (treeViewFolders.SelectedItem as TreeViewItem)?.Tag as Guid?;
        }

        private void NewFolder_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.CreateNewFolder();
            RefreshFolderTab();
        }

        private void NewSubFolder_OnClick(object sender, RoutedEventArgs e)
        {
            // With no folder selected the click does nothing.
            if (SelectedTreeFolder() is Guid folderGuid)
            {
                _vm.CreateNewFolder(folderGuid);
                RefreshFolderTab();
            }
        }

        private void DeleteFolder_OnClick(object sender, RoutedEventArgs e)
        {
            // The confirmation box is shown only when a folder is selected, because && stops at
            // the first false condition.
            if (SelectedTreeFolder() is Guid folderGuid
                && MessageBox.Show("Are you sure you want to delete this folder and its sub-folders?", "Delete Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                _vm.DeleteFolder(folderGuid);
                RefreshFolderTab();
            }
        }

        private void CopyFolder_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedTreeFolder() is Guid folderGuid)
            {
                // Only the copy is recorded; no refresh follows here, and PasteFolder_OnClick
                // rebuilds the tree afterwards.
                _vm.CopyFolder(folderGuid);
            }
        }

        /// <summary>
        /// Pastes under the selected folder, or as a top folder when none is selected.
        /// </summary>
        private void PasteFolder_OnClick(object sender, RoutedEventArgs e)
        {
            // A null from SelectedTreeFolder is passed on as is.
            _vm.PasteFolder(SelectedTreeFolder());
            RefreshFolderTab();
        }

        #endregion

        #region Tab Methods

        /// <summary>
        /// Selecting on right-click makes context-menu commands act on the row under the cursor,
        /// since they all read the selection through SelectedTreeFolder.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDownEvent(object sender, RoutedEventArgs e)
        {
            // select the row under the cursor
            (sender as TreeViewItem).IsSelected = true;
        }

        /// <summary>
        /// Registered as a class handler, so it runs for TreeViewItems in every tree, including the
        /// folder selection window's tree.
        /// </summary>
        private void TreeViewItem_PreviewMouseLeftButtonDownEvent(object sender, RoutedEventArgs e)
        {
            (sender as TreeViewItem).IsSelected = true;
            var treeName = string.Empty;
            // Every TreeViewItem must carry a Guid in its Tag; the unboxing throws otherwise.
            var folderGuid = (Guid) (sender as TreeViewItem).Tag;

            if (sender is TreeViewItem)
                treeName = (TreeViewHelper.GetSelectedTreeViewItemParent(sender as TreeViewItem) as TreeView)?.Name;

            // A click in the main folder tree also reloads the data grid for that folder, while a
            // click in any other tree only records the folder.
            if (treeName == "treeViewFolders")
            {
                _vm.SelectedFolderGuid = folderGuid;
                _vm.RefreshDataGrid.Execute(null);
            }
            else
            {
                _vm.SelectedFolderGuid = folderGuid;
            }
        }

        private void FoldersGrid_OnUpdated(object sender, DataTransferEventArgs e)
        {
            // Clears the grid's selection after each binding transfer, so no row stays highlighted
            // after its data changes.
            if (sender is DataGrid)
                (sender as DataGrid).SelectedItem = null;
        }

        private void FoldersTab_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Rebuilds the tree and grid each time the folders tab is clicked.
            RefreshFolderTab();
        }

        private void Folders_OnKeyDown(object sender, KeyEventArgs e)
        {
            // F2 asks TreeViewHelper to switch the folder tree into its edit text box; the
            // finished name comes back through RenameFolder.
            if (e.Key == Key.F2) TreeViewHelper.ChangeTextBoxVisibilityForEdit(treeViewFolders);
        }

        private void InitializeFolderTabData()
        {
            // Must be set before any rename can happen, since the helper calls it back to apply
            // the new name.
            TreeViewHelper.MethodToCallForRename = RenameFolder;
            RefreshFolderTab();
        }

        private void RefreshFolderTab()
        {
            // Rebuilds the tree from _vm.Folders and then reloads the grid, so both show the same
            // folder state.
            TreeViewHelper.PopulateTreeView(_vm.Folders, treeViewFolders);
            _vm.RefreshDataGrid.Execute(null);
        }

        private void RefreshFolderSelectionTree()
        {
            // The selection window's tree is only rebuilt while that window exists.
            if (_vm.FolderSelectionWindow != null)
            {
                TreeViewHelper.PopulateTreeView(_vm.Folders, _vm.FolderSelectionWindow.FolderSelectionTreeView);
            }
        }

        #endregion

        #region Filter methods

        /// <summary>
        /// SelectionChanged bubbles up from child ComboBoxes and DataGrids as well, so the
        /// OriginalSource test keeps only real tab switches.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 4 reasons for this event to be raised
            // selectionchanged (currentlyhosing)
            // tabselectionchanged
            // comboboxselectionchanged 
            // datagridselectionchanged

            if (e.OriginalSource is TabControl)
            {
                // Any tab switch clears the selected wall.
                _vm.SelectedWall = null;
                if (FoldersTab.IsSelected)
                {
                    RefreshFolderTab();
                }

                if (BIMWizardTab.IsSelected)
                {
                    _vm.UpdateCeilingAndWallTypeForMainTab();
                }
            }
        }

        /// <summary>
        /// A filter's remove button names its view model method in its Tag.
        /// </summary>
        private void RemoveFilter_OnClick(object sender, RoutedEventArgs e)
        {
            // The Tag must name a public, parameterless method on the view model. GetMethod
            // returns null for an unknown name, and the Invoke call then throws
            // NullReferenceException.
            _vm.GetType().GetMethod((string)((FrameworkElement)sender).Tag).Invoke(_vm, null);
        }

        private void RegisterClassHandlers()
        {
            // Class handlers run for every TreeViewItem in the application, not only those in this
            // window.
            EventManager.RegisterClassHandler(typeof(TreeViewItem), PreviewMouseRightButtonDownEvent,
                new RoutedEventHandler(TreeViewItem_PreviewMouseRightButtonDownEvent));

            EventManager.RegisterClassHandler(typeof(TreeViewItem), PreviewMouseLeftButtonDownEvent,
                new RoutedEventHandler(TreeViewItem_PreviewMouseLeftButtonDownEvent));
        }

        #endregion


        /// <summary>
        /// The first wizard page moves on only when a building class has been chosen; otherwise a
        /// message is shown and the page stays.
        /// </summary>
        private void btnNextBuildingClass_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_vm.BuildingClass))
            {
                MessageBox.Show("Please select a building class");
            }
            else
            {
                toStoriesPage(sender, e);
            }
        }

        /// <summary>
        /// The same check for the stories step.
        /// </summary>
        private void btnNextStories_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_vm.Stories))
            {
                MessageBox.Show("Please select levels");
            }
            else
            {
                toFramingPage(sender, e);
            }
        }

        /// <summary>
        /// The same check for the framing step; on success the answers page is shown.
        /// </summary>
        private void btnNextFraming_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_vm.Framing))
            {
                MessageBox.Show("Please select framing");
            }
            else
            {
                toAnswersPage(sender, e);
            }
        }

        /// <summary>
        /// Each page method shows the breadcrumbs up to and including its own page, selects only
        /// its own breadcrumb and shows only its own page. For example, toFramingPage shows four
        /// breadcrumbs, hides Answers and shows only the Framing panel.
        /// </summary>
        private void toSolutionsWelcomePage(object sender, RoutedEventArgs e)
        {
            SolutionsWelcomeBreadcrumb.Visibility = Visibility.Visible;
            BuildingClassBreadcrumb.Visibility = Visibility.Collapsed;
            StoriesBreadcrumb.Visibility = Visibility.Collapsed;
            FramingBreadcrumb.Visibility = Visibility.Collapsed;
            AnswersBreadcrumb.Visibility = Visibility.Collapsed;
            SolutionsWelcomeBreadcrumb.IsSelected = true;
            BuildingClassBreadcrumb.IsSelected = false;
            StoriesBreadcrumb.IsSelected = false;
            FramingBreadcrumb.IsSelected = false;
            AnswersBreadcrumb.IsSelected = false;

            SolutionsWelcomeScreen.Visibility = Visibility.Visible;
            BuildingClass.Visibility = Visibility.Collapsed;
            Stories.Visibility = Visibility.Collapsed;
            Framing.Visibility = Visibility.Collapsed;
            Answers.Visibility = Visibility.Collapsed;
        }

        private void toBuildingClassPage(object sender, RoutedEventArgs e)
        {
            SolutionsWelcomeBreadcrumb.Visibility = Visibility.Visible;
            BuildingClassBreadcrumb.Visibility = Visibility.Visible;
            StoriesBreadcrumb.Visibility = Visibility.Collapsed;
            FramingBreadcrumb.Visibility = Visibility.Collapsed;
            AnswersBreadcrumb.Visibility = Visibility.Collapsed;
            SolutionsWelcomeBreadcrumb.IsSelected = false;
            BuildingClassBreadcrumb.IsSelected = true;
            StoriesBreadcrumb.IsSelected = false;
            FramingBreadcrumb.IsSelected = false;
            AnswersBreadcrumb.IsSelected = false;

            SolutionsWelcomeScreen.Visibility = Visibility.Collapsed;
            BuildingClass.Visibility = Visibility.Visible;
            Stories.Visibility = Visibility.Collapsed;
            Framing.Visibility = Visibility.Collapsed;
            Answers.Visibility = Visibility.Collapsed;
        }

        private void toStoriesPage(object sender, RoutedEventArgs e)
        {
            SolutionsWelcomeBreadcrumb.Visibility = Visibility.Visible;
            BuildingClassBreadcrumb.Visibility = Visibility.Visible;
            StoriesBreadcrumb.Visibility = Visibility.Visible;
            FramingBreadcrumb.Visibility = Visibility.Collapsed;
            AnswersBreadcrumb.Visibility = Visibility.Collapsed;
            SolutionsWelcomeBreadcrumb.IsSelected = false;
            BuildingClassBreadcrumb.IsSelected = false;
            StoriesBreadcrumb.IsSelected = true;
            FramingBreadcrumb.IsSelected = false;
            AnswersBreadcrumb.IsSelected = false;

            SolutionsWelcomeScreen.Visibility = Visibility.Collapsed;
            BuildingClass.Visibility = Visibility.Collapsed;
            Stories.Visibility = Visibility.Visible;
            Framing.Visibility = Visibility.Collapsed;
            Answers.Visibility = Visibility.Collapsed;
        }

        private void toFramingPage(object sender, RoutedEventArgs e)
        {
            SolutionsWelcomeBreadcrumb.Visibility = Visibility.Visible;
            BuildingClassBreadcrumb.Visibility = Visibility.Visible;
            StoriesBreadcrumb.Visibility = Visibility.Visible;
            FramingBreadcrumb.Visibility = Visibility.Visible;
            AnswersBreadcrumb.Visibility = Visibility.Collapsed;
            SolutionsWelcomeBreadcrumb.IsSelected = false;
            BuildingClassBreadcrumb.IsSelected = false;
            StoriesBreadcrumb.IsSelected = false;
            FramingBreadcrumb.IsSelected = true;
            AnswersBreadcrumb.IsSelected = false;

            SolutionsWelcomeScreen.Visibility = Visibility.Collapsed;
            BuildingClass.Visibility = Visibility.Collapsed;
            Stories.Visibility = Visibility.Collapsed;
            Framing.Visibility = Visibility.Visible;
            Answers.Visibility = Visibility.Collapsed;
        }

        private void toAnswersPage(object sender, RoutedEventArgs e)
        {
            SolutionsWelcomeBreadcrumb.Visibility = Visibility.Visible;
            BuildingClassBreadcrumb.Visibility = Visibility.Visible;
            StoriesBreadcrumb.Visibility = Visibility.Visible;
            FramingBreadcrumb.Visibility = Visibility.Visible;
            AnswersBreadcrumb.Visibility = Visibility.Visible;
            SolutionsWelcomeBreadcrumb.IsSelected = false;
            BuildingClassBreadcrumb.IsSelected = false;
            StoriesBreadcrumb.IsSelected = false;
            FramingBreadcrumb.IsSelected = false;
            AnswersBreadcrumb.IsSelected = true;

            SolutionsWelcomeScreen.Visibility = Visibility.Collapsed;
            BuildingClass.Visibility = Visibility.Collapsed;
            Stories.Visibility = Visibility.Collapsed;
            Framing.Visibility = Visibility.Collapsed;
            Answers.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// A RadioButton needs a non-null Tag, because Tag.ToString throws on null. The tag text
        /// becomes the view model value that the Next button later checks.
        /// </summary>
        private void BuildingClass_OnChecked(object sender, RoutedEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.BuildingClass = parameter;
        }

        private void Stories_OnChecked(object sender, RoutedEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.Stories = parameter;
        }

        private void Framing_OnChecked(object sender, RoutedEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.Framing = parameter;
        }
        /// <summary>
        /// Stores the choice and jumps straight to the stories page, without the empty check in
        /// btnNextBuildingClass_OnClick.
        /// </summary>
        private void StepOne_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.BuildingClass = parameter;
            toStoriesPage(sender, e);
        }

        /// <summary>
        /// Stores the stories choice and moves to the framing page.
        /// </summary>
        private void StepTwo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.Stories = parameter;
            toFramingPage(sender, e);
        }

        /// <summary>
        /// Stores the framing choice and shows the answers page, then asks the view model for the
        /// solution answers.
        /// </summary>
        private void StepThree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedButton = sender as RadioButton;
            if (selectedButton == null)
            {
                return;
            }

            var parameter = selectedButton.Tag.ToString();
            _vm.Framing = parameter;
            toAnswersPage(sender, e);
            _vm.GetSolutionAnswers();
        }
    }
}
