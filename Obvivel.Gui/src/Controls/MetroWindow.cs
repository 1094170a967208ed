using System.Windows;

namespace Obvivel.Gui.Controls
{
    /// <summary>
    /// The base window of the program's windows, a plain Window (the MahApps.Metro window of the
    /// same name is not used).
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
