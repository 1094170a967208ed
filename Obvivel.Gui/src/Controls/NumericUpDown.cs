using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obvivel.Gui.Controls
{
    /// <summary>
    /// A text box for a whole number from 0 to Maximum; other text is refused.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public int Maximum { get; set; } = int.MaxValue;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
            e.Handled = !int.TryParse(text, out var value) || value < 0 || value > Maximum;
            base.OnPreviewTextInput(e);
        }
    }
}
