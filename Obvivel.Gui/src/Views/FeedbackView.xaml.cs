/*
 * Code-behind for the feedback user control; it only loads its XAML-defined content and adds no
 * behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Obvivel.Gui.Controls;
using Obvivel.Gui.Utilities;
using GalaSoft.MvvmLight.Messaging;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    public partial class FeedbackView : UserControl
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
