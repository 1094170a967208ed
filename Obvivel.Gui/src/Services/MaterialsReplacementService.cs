/*
 * Keeps a map from a fixed list of material names to replacement names in a JSON file at
 * DirectoryHelper.MaterialsReplacementDbPath, and asks the Revit adapter which materials Revit
 * currently offers. Reads go through GetSavedMaterialsSerialized, which first writes the default
 * map (every value null) when the file is missing, so a first read finds a file. GetSavedMaterials
 * then projects the saved values onto the default keys, so the default list decides which keys
 * callers see. SetSavedMaterials creates the folder if needed and overwrites the whole file each
 * time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvivel.Gui.Utilities;
using Newtonsoft.Json;
using RevitPlugin.Services.Communications;

namespace Obvivel.Gui.Services
{
    public class MaterialsReplacementService : IMaterialsReplacementService
    {
        /// <summary>
        /// Source of Revit data; GetLatestRevitMaterials reads its GetAvailableMaterials reply as a
        /// JSON array of strings.
        /// </summary>
        private IRevitAdapter _revitAdapter;
        public MaterialsReplacementService(IRevitAdapter revitAdapter)
        {
            _revitAdapter = revitAdapter;
        }
        public List<string> GetLatestRevitMaterials()
        {
            return JsonConvert.DeserializeObject<List<string>>(_revitAdapter.GetRevitData(RevitAction.GetAvailableMaterials));
        }

        public Dictionary<string, string> GetSavedMaterials()
        {
            // The file text is parsed here, but only its values matter: the keys of the result
            // come from GetDefaultMaterials below.
            var savedDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(GetSavedMaterialsSerialized());

            // Example: a file holding {"Air_Barrier":"Membrane X","Old_Name":"Y"} gives
            // Air_Barrier mapped to Membrane X, drops Old_Name because it is not a default key,
            // and maps every other default key to null.
            return GetDefaultMaterials().ToDictionary(x => x.Key, x =>
            {
                // TryGetValue sets val to null when the key is absent, and that null becomes the
                // row's value, meaning no replacement.
                savedDictionary.TryGetValue(x.Key, out string val);
                return val;
            });
        }

        public string GetSavedMaterialsSerialized()
        {
            // A missing file is seeded with the defaults first, so the StreamReader below opens an
            // existing path on first run.
            if (!File.Exists(DirectoryHelper.MaterialsReplacementDbPath))
            {
                CreateAndSaveInitialMaterialsFile();
            }

            // Returns the raw file text unparsed; parsing is left to GetSavedMaterials.
            using (var streamReader = new StreamReader(DirectoryHelper.MaterialsReplacementDbPath))
            {
                return streamReader.ReadToEnd();
            }
        }      
        
        public Dictionary<string, string> SetSavedMaterials(Dictionary<string, string> replacementsDictionary)
        {
            // The whole map is written each time; the file's old contents are not merged, so keys
            // missing from the argument disappear from the file.
            var serialized = JsonHelper.SerializeObject(replacementsDictionary);

            var fi = new FileInfo(DirectoryHelper.MaterialsReplacementDbPath);
            // Creates the parent folder when it does not exist yet, so the first save works where
            // the settings folder has never been made; it does nothing if the folder already
            // exists.
            fi.Directory.Create();

            File.WriteAllText(fi.FullName, serialized);

            // Returns the same dictionary instance that was passed in.
            return replacementsDictionary;
        }

        /// <summary>
        /// Called only when the file is missing; it persists the default keys, all with null
        /// values.
        /// </summary>
        private void CreateAndSaveInitialMaterialsFile()
        {
            var replacementsDictionary = GetDefaultMaterials();

            SetSavedMaterials(replacementsDictionary);
        }

        /// <summary>
        /// Builds a new dictionary on each call, so callers may change the result without affecting
        /// later calls. Its keys are the material names this service manages and a null value means
        /// no replacement has been chosen; GetSavedMaterials and the reset-all action both take
        /// their key set from here.
        /// </summary>
        public Dictionary<string, string> GetDefaultMaterials()
        {
            return new Dictionary<string, string>()
            {
                {"Air_Barrier", null},
                {"Concrete_Panel_150mm", null },
                {"Concrete_Panel_200mm", null },
                {"Concrete_Panel_Autoclaved_Aerated_75mm", null },
                {"Flooring_Carpet_Underlay", null },
                {"Flooring_Ceramic_Tiles_6mm", null },
                {"Flooring_Generic Timber", null },
                {"Flooring_Particle Board_19mm", null },
                {"Flooring_Underlay_Acoustic", null },
                {"Flooring_Underlay_Foam", null },
                {"Masonry_Brick_110mm_Clay", null },
                {"Masonry_Brick_110mm_Clay_FRL 30", null },
                {"Masonry_Brick_110mm_Clay_FRL 60", null },
                {"Masonry_Brick_110mm_Clay_FRL 90", null },
                {"Masonry_Brick_110mm_Clay_FRL 120", null },
                {"Masonry_CMU_Core-Filled_140mm", null },
                {"Masonry_CMU_Core-Filled_190mm", null },
                {"Masonry_CMU_Core-Filled_QLD_190mm", null },
                {"Metal_Steel_Furring Channel_16mm", null },
                {"Metal_Steel_Furring Channel_28mm", null },
                {"Metal_Steel_Furring Channel_28mm_Acoustic Hangers_STSU", null },
                {"Metal_Steel_Furring Channel_28mm_Acoustic Mounts_Embelton", null },
                {"Metal_Steel_Furring Channel_28mm_Acoustic Mounts_STWC", null },
                {"Metal_Steel_QUIET STUD®_92W_55BMT_450CTRS", null },
                {"Metal_Steel_QUIET STUD®_92W_55BMT_600CTRS", null },
                {"Metal_Steel_Stud_150W_115BMT_400CTRS", null },
                {"Metal_Steel_Stud_150W_115BMT_600CTRS", null },
                {"Metal_Steel_Stud_150W_75BMT_400CTRS", null },
                {"Metal_Steel_Stud_150W_75BMT_600CTRS", null },
                {"Metal_Steel_Stud_51W_50BMT_400CTRS", null },
                {"Metal_Steel_Stud_51W_50BMT_600CTRS", null },
                {"Metal_Steel_Stud_64W_115BMT_400CTRS", null },
                {"Metal_Steel_Stud_64W_115BMT_600CTRS", null },
                {"Metal_Steel_Stud_64W_50BMT_400CTRS", null },
                {"Metal_Steel_Stud_64W_50BMT_600CTRS", null },
                {"Metal_Steel_Stud_64W_75BMT_400CTRS", null },
                {"Metal_Steel_Stud_64W_75BMT_600CTRS", null },
                {"Metal_Steel_Stud_70W", null },
                {"Metal_Steel_Stud_76W_115BMT_400CTRS", null },
                {"Metal_Steel_Stud_76W_115BMT_600CTRS", null },
                {"Metal_Steel_Stud_76W_55BMT_400CTRS", null },
                {"Metal_Steel_Stud_76W_55BMT_600CTRS", null },
                {"Metal_Steel_Stud_76W_75BMT_400CTRS", null },
                {"Metal_Steel_Stud_76W_75BMT_450CTRS", null },
                {"Metal_Steel_Stud_76W_75BMT_600CTRS", null },
                {"Metal_Steel_Stud_90W", null },
                {"Metal_Steel_Stud_92W", null },
                {"Metal_Steel_Stud_92W_115BMT_400CTRS", null },
                {"Metal_Steel_Stud_92W_115BMT_600CTRS", null },
                {"Metal_Steel_Stud_92W_55BMT_400CTRS", null },
                {"Metal_Steel_Stud_92W_55BMT_600CTRS", null },
                {"Metal_Steel_Stud_92W_75BMT_400CTRS", null },
                {"Metal_Steel_Stud_92W_75BMT_450CTRS", null },
                {"Metal_Steel_Stud_92W_75BMT_600CTRS", null },
                {"Metal_Steel_Stud_CH_102W_55BMT_300CTRS", null },
                {"Metal_Steel_Stud_CH_102W_55BMT_600CTRS", null },
                {"Metal_Steel_Stud_CH_102W_90BMT_300CTRS", null },
                {"Metal_Steel_Stud_CH_102W_90BMT_600CTRS", null },
                {"Metal_Steel_Stud_CH_64W_55BMT_300CTRS", null },
                {"Metal_Steel_Stud_CH_64W_55BMT_600CTRS", null },
                {"Metal_Steel_Stud_CH_64W_90BMT_300CTRS", null },
                {"Metal_Steel_Stud_CH_64W_90BMT_600CTRS", null },
                {"Metal_Steel_Stud_Generic", null },
                {"Metal_Steel_Stud_Staggered_150T_51W_50BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_64W_115BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_64W_50BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_64W_75BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_76W_115BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_76W_55BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_76W_75BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_92W_115BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_92W_55BMT", null },
                {"Metal_Steel_Stud_Staggered_150T_92W_75BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_51W_50BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_64W_115BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_64W_50BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_64W_75BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_76W_115BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_76W_55BMT", null },
                {"Metal_Steel_Stud_Staggered_92T_76W_75BMT", null },
                {"Metal_Steel_Top Cross Rail_38mm", null },
                {"Metal_Steel_Track_18mm", null },
                {"Siding_Generic Cladding", null },
                {"Siding_Timber Battens", null },
                {"Weatherproof Membrane_Breathable", null },
                {"Wood_Joist_240mm", null },
                {"Wood_Rafter_190mm", null },
                {"Wood_Stud_70W_450CTRS", null },
                {"Wood_Stud_70W_600CTRS", null },
                {"Wood_Stud_90W_450CTRS", null },
                {"Wood_Stud_90W_600CTRS", null },
                {"Wood_Stud_Generic", null },
                {"Wood_Stud_Staggered_120T", null },
                {"Wood_Stud_Staggered_140T", null },
                {"Wood_Stud_Staggered_90T", null },
            };
        }
    }
}
