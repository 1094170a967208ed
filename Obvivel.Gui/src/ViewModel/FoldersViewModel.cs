/*
 * Holds a settings service privately and exposes the MainViewModel passed to the constructor as a
 * public readonly field.
 */
using GalaSoft.MvvmLight;
using Obvivel.Gui.Services;

namespace Obvivel.Gui.ViewModel
{
    public class FoldersViewModel : ViewModelBase
    {
        private readonly ISettingsService _settingsService;

        public readonly MainViewModel MainViewModel;
        public FoldersViewModel(ISettingsService settingsService, MainViewModel mainViewModel)
        {
            _settingsService = settingsService;
            MainViewModel = mainViewModel;
        }
    }
}
