/*
 * Code-behind for the general panel; each click on its hyperlink opens a new, non-modal help
 * window, so several can be open at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for GeneralView.xaml
    /// </summary>
    public partial class GeneralView : UserControl
    {
        public GeneralView()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var helpWindow = new HelpView();
            helpWindow.Show();
        }
    }
}
