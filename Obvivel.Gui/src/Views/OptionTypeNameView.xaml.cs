using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvivel.Gui.Models;
using Obvivel.Gui.ViewModel;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for OptionTypeNameView.xaml
    /// </summary>
    public partial class OptionTypeNameView : UserControl
    {
        public OptionTypeNameView()
        {
            InitializeComponent();
        }

        private void ValidateRevitNameCharsOnInput(object sender, TextCompositionEventArgs e)
        {
            // If any typed character fails Wall.IsInvalidNameChar, the whole input is rejected.
            e.Handled = e.Text.Any(Wall.IsInvalidNameChar);
        }

        private void ValidateRevitNameCharsOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // limit input to clipboard if pasting string
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String dataString = (String)e.DataObject.GetData(typeof(String));
                // Pasting is all or nothing: one invalid character cancels the entire paste.
                bool hasInvalidChar = dataString.Any(Wall.IsInvalidNameChar);
                if (hasInvalidChar)
                    e.CancelCommand();
            }

            // cancel paste since we can't be sure
            //   the type of data in clipboard - could
            //   be bitmap, enhmetafile, fileDrop etc
            else
                e.CancelCommand();
        }
    }
}
