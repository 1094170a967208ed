/*
 * Code-behind for the folders panel, whose buttons delete, import and export folder data through
 * the MainViewModel held by its FoldersViewModel data context. Delete asks for confirmation and
 * then refreshes the grid. Import reads a chosen XML file and reports either success or the
 * exception text. Export writes the view model's XML to a file the user picks.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Obvivel.Gui.ViewModel;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for FoldersView.xaml
    /// </summary>
    public partial class FoldersView : UserControl
    {
        public FoldersView()
        {
            InitializeComponent();
        }
        
        private void DeleteAllFolders_OnClick(object sender, RoutedEventArgs e)
        {
            // Only OK proceeds; Cancel or closing the box leaves all folders untouched.
            if (MessageBox.Show("Are you sure you want to delete all folders? This operation is irrevresible.",
                    "Delete Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                var viewModel = (FoldersViewModel)this.DataContext;
                viewModel.MainViewModel.DeleteAllFolders();
                // refresh here
                viewModel.MainViewModel.RefreshDataGrid.Execute(null);
            }
        }
       
        private void ImportFolders_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (FoldersViewModel)this.DataContext;
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Xml (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (Stream stream = openFileDialog.OpenFile())
                {
                    try
                    {
                        // The whole file is read into one string, and any exception from reading
                        // or from ImportFolders is caught below and shown in a message box rather
                        // than propagated.
                        string xmlContent = new StreamReader(stream).ReadToEnd();
                        viewModel.MainViewModel.ImportFolders(xmlContent);
                        MessageBox.Show("Import completed successfully.");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("The XML could not be be imported successfully. " + ex);
                    }
                }
            }
        }

        private void ExportFolders_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (FoldersViewModel)this.DataContext;
            // The suggested name is FolderDataExport_ followed by the current tick count and .xml,
            // so it differs on each call.
            var fileName = string.Format("{0}_{1}.xml", "FolderDataExport", DateTime.Now.Ticks);
            var xmlData = viewModel.MainViewModel.GetFoldersXmlForExport();
            
            // A null or empty result is treated as having no folders, and no save dialog is shown.
            if (!String.IsNullOrEmpty(xmlData))
            {
                var saveDialog = new Microsoft.Win32.SaveFileDialog();
                saveDialog.Filter = "Xml (*.xml)|*.xml";
                saveDialog.FileName = fileName;
                
                var result = saveDialog.ShowDialog();
                // ShowDialog returns a nullable bool and only true writes; File.WriteAllText
                // overwrites an existing file of that name.
                if (result == true)
                {
                    File.WriteAllText(saveDialog.FileName, xmlData);
                    MessageBox.Show("Export completed successfully.");
                }
            }
            else
            {
                MessageBox.Show("There are no folders to export.");
            }           
        }
    }
}
