/*
 * Options window that closes itself when a CloseOptionsWindowMessage arrives through the default
 * MVVM Light messenger.
 */
using System.Windows;
using System.Windows.Controls;
using Obvivel.Gui.Controls;
using Obvivel.Gui.Utilities.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Obvivel.Gui.Views
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : MetroWindow
    {
        public OptionsView()
        {
            InitializeComponent();
            
            Messenger.Default.Register<CloseOptionsWindowMessage>(this, HandleCloseOptionsWindowMessage);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unregistering on closing drops this window's registration, so later messages no
            // longer call Close on it.
            Messenger.Default.Unregister<CloseOptionsWindowMessage>(this, HandleCloseOptionsWindowMessage);
            base.OnClosing(e);
        }

        private void HandleCloseOptionsWindowMessage(CloseOptionsWindowMessage message)
        {
            Close();
        }
    }
}
