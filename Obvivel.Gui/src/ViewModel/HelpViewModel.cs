/*
 * Loads the show-help-on-startup flag from the settings service at construction and exposes it for
 * binding. The flag is saved only when UpdateShowHelpOnStartupCommand runs. Assigning the property
 * alone does not save it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities.Messages;
using Obvivel.Gui.Models;
using System.Windows.Input;

namespace Obvivel.Gui.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;

        private ICommand _updateShowHelpOnStartupCommand;

        private bool _showHelpOnStartup;

        public HelpViewModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;

            GeneralSettings currentSettings = _settingsService.GetGeneralSettings();
            this.ShowHelpOnStartup = currentSettings.ShowHelpOnStartup;
        }

        private void UpdateShowHelpOnStartup()
        {
            // Saves whatever value the property holds at the moment the command executes.
            _settingsService.UpdateShowHelpOnStartupField(this.ShowHelpOnStartup);
        }
        public ICommand UpdateShowHelpOnStartupCommand
        {
            get
            {
                // Created lazily on first access and then reused.
                return _updateShowHelpOnStartupCommand ?? 
                    (_updateShowHelpOnStartupCommand = new RelayCommand(UpdateShowHelpOnStartup));
            }
        }

        public bool ShowHelpOnStartup
        {
            get
            {
                return _showHelpOnStartup;
            }
            set
            {
                // Notifies on every assignment, even an unchanged value, including the initial
                // load in the constructor.
                _showHelpOnStartup = value;
                RaisePropertyChanged(nameof(ShowHelpOnStartup));
            }
        }
    }
}
