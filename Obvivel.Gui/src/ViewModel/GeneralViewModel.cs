/*
 * Keeps editable copies of the auto-minimize and show-export-button settings, loaded from the
 * settings service at construction. A reset message or ResetCommand reloads both values from the
 * service. A save message writes them back. Cleanup removes both message handlers. Setting
 * ShowExportButton also copies its value into IsExportButtonSettingSelected, so the two stay equal
 * after any real change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities.Messages;
using System.Windows.Input;
using ElementType = Obvivel.Gui.Models.ElementType;

namespace Obvivel.Gui.ViewModel
{
    public class GeneralViewModel : ViewModelBase
    {
        private readonly ElementType _type;
        private readonly ISettingsService _settingsService;

        private ICommand _resetCommand;
        private bool _isAutoMinimized;
        private bool _showExportButton;
        private bool _isExportButtonSettingSelected;

        /// <summary>
        /// Values go through the property setters, so bindings are notified. Messages sent before
        /// the handlers are registered are not handled.
        /// </summary>
        public GeneralViewModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;

            GeneralSettings currentSettings = _settingsService.GetGeneralSettings();
            this.IsAutoMinimized = currentSettings.IsAutoMinimized;
            this.ShowExportButton = currentSettings.ShowExportButton;

            Messenger.Default.Register<ResetOptionsMessage>(this, HandleResetOptionsMessage);
            Messenger.Default.Register<SaveGeneralSettingsMessage>(this, HandleSaveGeneralSettingsMessage);
        }

        /// <summary>
        /// Unregisters the same message types and handlers registered in the constructor, so later
        /// broadcasts stop reaching this instance.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<ResetOptionsMessage>(this, HandleResetOptionsMessage);
            Messenger.Default.Unregister<SaveGeneralSettingsMessage>(this, HandleSaveGeneralSettingsMessage);

            base.Cleanup();
        }

        private void HandleResetOptionsMessage(ResetOptionsMessage message)
        {
            Reset();
        }
        /// <summary>
        /// Created on first access and cached, so bindings always get the same RelayCommand.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                return _resetCommand ?? (_resetCommand = new RelayCommand(Reset));
            }
        }
        /// <summary>
        /// Discards unsaved edits by rereading the stored values, asking the service once per
        /// property.
        /// </summary>
        private void Reset()
        {
            IsAutoMinimized = _settingsService.GetGeneralSettings().IsAutoMinimized;
            ShowExportButton = _settingsService.GetGeneralSettings().ShowExportButton;
        }

        private void HandleSaveGeneralSettingsMessage(SaveGeneralSettingsMessage message)
        {
            // Each update call gets its own new GeneralSettings with only one property copied in.
            // Its other properties keep their defaults.
            _settingsService.UpdateAutoMinimizeField(new GeneralSettings
            {
                IsAutoMinimized = IsAutoMinimized
            });

            _settingsService.UpdateShowExportButton(new GeneralSettings()
            {
                ShowExportButton = ShowExportButton
            });

        }

        public bool IsAutoMinimized
        {
            get
            {
                return _isAutoMinimized;
            }
            set
            {
                _isAutoMinimized = value;
                RaisePropertyChanged(nameof(IsAutoMinimized));
            }
        }

        public bool ShowExportButton
        {
            get
            {
                return _showExportButton;
            }
            set
            {
                // An unchanged value raises no notification and leaves
                // IsExportButtonSettingSelected alone. If true is loaded at construction, both
                // fields become true and both are notified. If false is loaded, nothing happens,
                // since the field already defaults to false.
                if (_showExportButton == value) return;

                _showExportButton = value;
                IsExportButtonSettingSelected = _showExportButton;
                RaisePropertyChanged(nameof(ShowExportButton));
            }
        }

        public bool IsExportButtonSettingSelected
        {
            get
            {
                return _isExportButtonSettingSelected;
            }
            set
            {
                _isExportButtonSettingSelected = value;
                RaisePropertyChanged(nameof(IsExportButtonSettingSelected));
            }
        }
    }
}
