/*
 * Keeps an editable list of name parts for one element type, loaded from the settings service at
 * construction and on every reset message, and written back on every save message. Commands add
 * the chosen field or a piece of text, remove or move the selected part, restore the defaults, or
 * swap the list with one read from or written to a text file whose kind follows the element type.
 * Changing the selection, the chosen field or the text makes every command re-check whether it can
 * run. The two messenger registrations stay until Cleanup unregisters them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities.Messages;

namespace Obvivel.Gui.ViewModel
{
    /// <summary>
    /// Edits the parts that make up the generated type name of walls or of ceilings: database
    /// fields and custom text. Edits are written on SaveOptionsMessage and dropped on
    /// ResetOptionsMessage.
    /// </summary>
    public class OptionTypeNameViewModel : ViewModelBase
    {
        private readonly ElementType _type;
        private readonly ISettingsService _settingsService;
        private readonly IFileService _fileService;
        private ObservableCollection<CustomTypeNamePart> _parts;
        private CustomTypeNamePart _selectedPart;
        private FieldInfo _selectedField;
        private string _customText;

        public OptionTypeNameViewModel(ElementType type, ISettingsService settingsService, IFieldService fieldService, IFileService fileService)
        {
            _type = type;
            _settingsService = settingsService;
            _fileService = fileService;
            // Chosen once: any type other than Wall gets the ceiling fields.
            AvailableFields = type == ElementType.Wall ? fieldService.GetWallFields() : fieldService.GetCeilingFields();
            // Reset runs before the commands exist; it only assigns Parts, whose setter does not
            // touch the commands.
            Reset();

            // Nothing stops the same field being added twice; each click appends another part.
            AddFieldCommand = new RelayCommand(() => Parts.Add(new CustomTypeNamePart { PredefinedField = SelectedField }), () => SelectedField != null);
            AddCustomTextCommand = new RelayCommand(() => Parts.Add(new CustomTypeNamePart { CustomField = CustomText }), () => !string.IsNullOrEmpty(CustomText));
            // Parts flagged IsModelField can never be removed, so the model part always stays in
            // the name.
            RemovePartCommand = new RelayCommand(() => Parts.Remove(SelectedPart), () => SelectedPart != null && !SelectedPart.IsModelField);
            MoveUpCommand = new RelayCommand(() => Move(-1), () => SelectedPart != null);
            MoveDownCommand = new RelayCommand(() => Move(1), () => SelectedPart != null);
            // Assigns a new collection rather than clearing the old one, so bindings see the Parts
            // property change.
            DefaultCommand = new RelayCommand(() => Parts = new ObservableCollection<CustomTypeNamePart>(CustomTypeNamePart.DefaultFields));
            ImportCommand = new RelayCommand(Import);
            ExportCommand = new RelayCommand(() => _fileService.ExportToTextFile(new CustomTypeName(Parts), FileType));

            // Every live instance, wall and ceiling alike, reacts to the same message, so one save
            // or cancel covers both lists.
            Messenger.Default.Register<SaveOptionsMessage>(this, message => Save());
            Messenger.Default.Register<ResetOptionsMessage>(this, message => Reset());
        }

        public IReadOnlyList<FieldInfo> AvailableFields { get; }

        public ObservableCollection<CustomTypeNamePart> Parts
        {
            get => _parts;
            set => Set(ref _parts, value);
        }

        public CustomTypeNamePart SelectedPart
        {
            get => _selectedPart;
            // Re-checks the commands after each change so buttons bound to them enable or disable.
            set { Set(ref _selectedPart, value); RaiseCanExecuteChanged(); }
        }

        public FieldInfo SelectedField
        {
            get => _selectedField;
            set { Set(ref _selectedField, value); RaiseCanExecuteChanged(); }
        }

        public string CustomText
        {
            get => _customText;
            set { Set(ref _customText, value); RaiseCanExecuteChanged(); }
        }

        public RelayCommand AddFieldCommand { get; }
        public RelayCommand AddCustomTextCommand { get; }
        public RelayCommand RemovePartCommand { get; }
        public RelayCommand MoveUpCommand { get; }
        public RelayCommand MoveDownCommand { get; }
        public ICommand DefaultCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ExportCommand { get; }

        private ImportExportFileType FileType => _type == ElementType.Wall ? ImportExportFileType.WallTypeName : ImportExportFileType.CeilingTypeName;

        /// <summary>
        /// The null checks let this run if a setter fires before the constructor has created the
        /// commands.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            AddFieldCommand?.RaiseCanExecuteChanged();
            AddCustomTextCommand?.RaiseCanExecuteChanged();
            RemovePartCommand?.RaiseCanExecuteChanged();
            MoveUpCommand?.RaiseCanExecuteChanged();
            MoveDownCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Example with two parts: index 0 with offset 1 gives 1, which is below Count 2, so the
        /// parts swap; index 0 with offset -1 gives -1 and nothing moves.
        /// </summary>
        private void Move(int offset)
        {
            var index = Parts.IndexOf(SelectedPart);
            if (index + offset >= 0 && index + offset < Parts.Count)
                Parts.Move(index, index + offset);
        }

        private void Import()
        {
            // A null result leaves the current parts as they are.
            var imported = _fileService.ImportFromTextFile<CustomTypeName>(FileType);
            if (imported != null)
                Parts = imported.ToObservableCollection();
        }

        private void Reset()
        {
            // Reloads from settings into a new collection, dropping every unsaved edit.
            Parts = (_type == ElementType.Wall ? _settingsService.GetWallNameFields() : _settingsService.GetCeilingNameFields()).ToObservableCollection();
        }

        private void Save()
        {
            // A new CustomTypeName is built from the current parts on every save.
            if (_type == ElementType.Wall)
                _settingsService.UpdateWallNameFields(new CustomTypeName(Parts));
            else
                _settingsService.UpdateCeilingNameFields(new CustomTypeName(Parts));
        }
    }
}
