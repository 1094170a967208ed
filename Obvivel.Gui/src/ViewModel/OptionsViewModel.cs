using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.Utilities.Messages;

namespace Obvivel.Gui.ViewModel
{
    /// <summary>
    /// The options window's buttons. The pages' view models do the work when they receive the
    /// messages: Save writes every page and closes, Cancel reloads the saved values and closes,
    /// Reset reloads them and keeps the window open.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        private ICommand _saveCommand;
        private ICommand _cancelCommand;
        private ICommand _resetCommand;
        private ICommand _whatsNewCommand;

        /// <summary>
        /// The material replacement page applies to Revit only.
        /// </summary>
        public bool IsForArchicad => Globals.IsForArchicad;

        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new RelayCommand(Save));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel));

        public ICommand ResetCommand => _resetCommand ?? (_resetCommand = new RelayCommand(() => Messenger.Default.Send(new ResetOptionsMessage())));

        public ICommand WhatsNewCommand => _whatsNewCommand ?? (_whatsNewCommand = new RelayCommand(() => Messenger.Default.Send(new OpenWhatsNewMessage())));

        private void Save()
        {
            Messenger.Default.Send(new SaveOptionsMessage());
            Messenger.Default.Send(new SaveGeneralSettingsMessage());
            Messenger.Default.Send(new CloseOptionsWindowMessage());
        }

        private void Cancel()
        {
            Messenger.Default.Send(new ResetOptionsMessage());
            Messenger.Default.Send(new CloseOptionsWindowMessage());
        }
    }
}
