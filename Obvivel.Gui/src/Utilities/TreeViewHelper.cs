using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obvivel.Gui.Models.Folders;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Builds the folder trees. Each item's Tag is its folder's Guid, and its header holds the
    /// name as a TextBlock and a hidden TextBox used for renaming (F2, ended by Enter or leaving
    /// the box).
    /// </summary>
    public static class TreeViewHelper
    {
        /// <summary>
        /// Called with the folder's Guid and the new name when a rename ends.
        /// </summary>
        public static Func<Guid, string, bool> MethodToCallForRename { get; set; }

        public static void PopulateTreeView(IList<Folder> folders, TreeView tree)
        {
            tree.Items.Clear();
            AddItems(folders, tree.Items);
        }

        private static void AddItems(IList<Folder> folders, ItemCollection items)
        {
            if (folders == null)
                return;

            foreach (var folder in folders)
            {
                var textBlock = new TextBlock { Text = folder.Name };
                var textBox = new TextBox { Text = folder.Name, Visibility = Visibility.Collapsed };
                var header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(textBlock);
                header.Children.Add(textBox);
                var item = new TreeViewItem { Header = header, Tag = folder.Id, IsExpanded = true };

                textBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) EndEdit(item); };
                textBox.LostFocus += (sender, e) => EndEdit(item);

                AddItems(folder.SubFolders, item.Items);
                items.Add(item);
            }
        }

        public static void ChangeTextBoxVisibilityForEdit(TreeView tree)
        {
            if (!(tree.SelectedItem is TreeViewItem item))
                return;

            var header = (StackPanel)item.Header;
            var textBox = (TextBox)header.Children[1];
            header.Children[0].Visibility = Visibility.Collapsed;
            textBox.Visibility = Visibility.Visible;
            textBox.Focus();
            textBox.SelectAll();
        }

        private static void EndEdit(TreeViewItem item)
        {
            var header = (StackPanel)item.Header;
            var textBox = (TextBox)header.Children[1];
            if (textBox.Visibility != Visibility.Visible)
                return;

            textBox.Visibility = Visibility.Collapsed;
            header.Children[0].Visibility = Visibility.Visible;
            MethodToCallForRename?.Invoke((Guid)item.Tag, textBox.Text);
        }

        /// <summary>
        /// The TreeView that holds the item, however deep it is nested; null when there is none.
        /// </summary>
        public static DependencyObject GetSelectedTreeViewItemParent(TreeViewItem item)
        {
            DependencyObject parent = item;
            while (parent != null && !(parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
    }
}
