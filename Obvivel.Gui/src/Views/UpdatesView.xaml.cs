/*
 * Shows the what's-new window, with a heading that carries the running assembly's version, and
 * closes it on the button's click.
 */
using System.Reflection;
using System.Windows;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// What's new in this version.
    /// </summary>
    public partial class UpdatesView : Window
    {
        public UpdatesView()
        {
            InitializeComponent();
            // The version comes from the executing assembly's name, so the heading follows the
            // built assembly.
            VersionText.Text = "What's new in Obvivel BIM Wizard " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
