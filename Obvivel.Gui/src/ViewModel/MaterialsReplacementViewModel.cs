/*
 * Backs the material replacement editor. It loads the saved map into an observable list of
 * key/value rows, lets the user pick, clear, import or export replacement names, and writes the
 * rows to the service only when a SaveOptionsMessage arrives. A ResetOptionsMessage reloads the
 * rows from the saved file and drops unsaved edits. Every single-row edit goes through
 * ReplaceMaterial, which swaps a row in place so keys and row order stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Obvivel.Gui.Controls;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.Utilities.Messages;


namespace Obvivel.Gui.ViewModel
{
    public class MaterialsReplacementViewModel : ViewModelBase
    {
        private ObservableCollection<KeyValuePair<string, string>> _replacementsDictionary;
        private KeyValuePair<string, string> _selectedMaterial;

        private ICommand _pickNewMaterialCommand;
        private IMaterialsReplacementService _materialsReplacementService;
        private IFileService _fileService;
        private ICommand _resetMaterialCommand;
        private ICommand _resetAllCommand;
        private ICommand _importCommand;
        private ICommand _exportCommand;
        private ObservableCollection<string> _availableRevitMaterials;

        public MaterialsReplacementViewModel(IMaterialsReplacementService materialsReplacementService, IFileService fileService)
        {
            // Under Archicad the view model stays empty: services, rows and available materials
            // remain null and no message handlers are registered.
            if(Globals.IsForArchicad)
                return;
            this._materialsReplacementService = materialsReplacementService;
            this._fileService = fileService;

            // Loading may create the saved file with default values on first run; the next call
            // queries Revit through the service.
            GetSavedMaterials();
            UpdateAvailableRevitMaterials();
            Messenger.Default.Register<ResetOptionsMessage>(this, HandleResetOptionsMessage);
            Messenger.Default.Register<SaveOptionsMessage>(this, HandleSaveOptionsMessage);
        }

        public ObservableCollection<KeyValuePair<string, string>> ReplacementsDictionary
        {
            get => _replacementsDictionary;
            set
            {
                _replacementsDictionary = value;
                RaisePropertyChanged(nameof(ReplacementsDictionary));
            }
        }

        public KeyValuePair<string, string> SelectedMaterial
        {
            get => _selectedMaterial;
            set
            {
                _selectedMaterial = value;
                RaisePropertyChanged(nameof(SelectedMaterial));
            }
        }

        public ObservableCollection<string> AvailableRevitMaterials
        {
            get => _availableRevitMaterials;
            set
            {
                _availableRevitMaterials = value;
                RaisePropertyChanged(nameof(AvailableRevitMaterials));
            }
        }

        public ICommand PickNewMaterialCommand => _pickNewMaterialCommand ?? (_pickNewMaterialCommand = new RelayCommand(PickNewMaterial));

        private void PickNewMaterial()
        {
            // The Revit list is refetched just before the popup opens, so it shows the materials
            // Revit offers at that moment.
            UpdateAvailableRevitMaterials();
            var popup = new MaterialSelectControl();
            popup.Materials = AvailableRevitMaterials.ToList();
            popup.ShowDialog();

            // A cancelled dialog or a blank selection leaves the row unchanged.
            if (popup.Success && !string.IsNullOrWhiteSpace((string)popup.MaterialsListBox.SelectedItem))
            {
                var newMaterial = (string)popup.MaterialsListBox.SelectedItem;
                // SelectedMaterial's default value has a null Key, which matches no row, so
                // nothing changes.
                ReplaceMaterial(SelectedMaterial.Key, newMaterial);
            }
        }

        private void HandleSaveOptionsMessage(SaveOptionsMessage message)
        {
            // Rows come from a dictionary and ReplaceMaterial never changes keys, so keys stay
            // unique and ToDictionary does not meet duplicates.
            _materialsReplacementService.SetSavedMaterials(
                ReplacementsDictionary.ToDictionary(x => x.Key, y => y.Value));
        }

        private void HandleResetOptionsMessage(ResetOptionsMessage message)
        {
            Reset();
        }

        private void GetSavedMaterials()
        {
            ReplacementsDictionary = new ObservableCollection<KeyValuePair<string, string>>(
                _materialsReplacementService.GetSavedMaterials());
        }

        /// <summary>
        /// A materialKey that isn't in the collection (no row selected) changes nothing. KeyValuePair
        /// is immutable, so the entry is swapped at its index; this keeps the row order and raises
        /// a Replace change instead of a reset.
        /// </summary>
        private void ReplaceMaterial(string materialKey, string newMaterialValue)
        {
            // When nothing matches, FirstOrDefault returns the default KeyValuePair, whose Key is
            // null; the check below relies on that.
            var materialToChange = ReplacementsDictionary.FirstOrDefault(x => x.Key == materialKey);
            if (materialToChange.Key == null)
                return;
            // IndexOf compares both key and value, and with unique keys the first equal row is the
            // one just found.
            var indexToChange = ReplacementsDictionary.IndexOf(materialToChange);
            var updatedMaterial = new KeyValuePair<string, string>(materialToChange.Key, newMaterialValue);
            ReplacementsDictionary[indexToChange] = updatedMaterial;
        }

        private void Reset()
        {
            GetSavedMaterials();
        }

        public ICommand ResetMaterialCommand => _resetMaterialCommand ?? (_resetMaterialCommand = new RelayCommand(ResetMaterial));

        private void ResetMaterial()
        {
            // Setting null puts the row back to its default state of no replacement.
            ReplaceMaterial(SelectedMaterial.Key, null);
        }

        public ICommand ResetAllCommand => _resetAllCommand ?? (_resetAllCommand = new RelayCommand(ResetAllMaterials));

        /// <summary>
        /// Only after Yes do the rows become the default list with all values null; the file keeps
        /// its old contents until a save message arrives.
        /// </summary>
        private void ResetAllMaterials()
        {
            var result = MessageBox.Show("Are you sure you want to reset all new material names?", "Material Replacement Reset", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                ReplacementsDictionary = new ObservableCollection<KeyValuePair<string, string>>(_materialsReplacementService.GetDefaultMaterials());
            }
        }

        public ICommand ImportCommand => _importCommand ?? (_importCommand = new RelayCommand(Import));

        private void Import()
        {
            var importedDictionary = _fileService.ImportFromTextFile<Dictionary<string, string>>(".json");

            // A null or empty import result ends here without any message to the user.
            if (importedDictionary == null || !importedDictionary.Any())
                return;

            //Replace materials in dictionary where the imported dictionary contains the same key.
            foreach (var key in ReplacementsDictionary.Select(x => x.Key).ToList())
            {
                // Only keys already in the rows are applied; imported keys not present are
                // ignored, and an imported null clears that row. The key list is copied with
                // ToList first because ReplaceMaterial assigns into the collection being
                // enumerated.
                if (importedDictionary.TryGetValue(key, out string imported))
                {
                    ReplaceMaterial(key, imported);
                }
            }

            UpdateAvailableRevitMaterials();

            MessageBox.Show("Import Successful.", "Import Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new RelayCommand(Export));

        private void Export()
        {
            // Exports the current rows, including unsaved edits, rather than the saved file.
            _fileService.ExportToTextFile(ReplacementsDictionary.ToDictionary(x => x.Key, y => y.Value),
                "MaterialReplacmentsExport", ".json");
        }

        private void UpdateAvailableRevitMaterials()
        {
            // Replaces the whole collection, raising one property change for
            // AvailableRevitMaterials instead of per-item changes.
            AvailableRevitMaterials = new ObservableCollection<string>(_materialsReplacementService.GetLatestRevitMaterials());
        }
    }
}
