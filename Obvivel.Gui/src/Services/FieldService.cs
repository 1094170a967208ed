/*
 * Loads field definitions from three JSON files under the BIM wizard directory and serves combined
 * wall and ceiling lists. Each file is read at most once per instance, on first need, and then
 * cached. The wall and ceiling lists are built by putting the shared definitions first and
 * appending the kind-specific ones, and the results are cached as well.
 */
using System.Collections.Generic;
using System.Linq;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.Models;

namespace Obvivel.Gui.Services
{
    public class FieldService : IFieldService
    {
        private string BIMWizardLocation = DirectoryHelper.BIMWizardPath;

        private const string filePathShared = "Data/Fields/shared.json";
        private const string filePathWall = "Data/Fields/wall.json";
        private const string filePathCeiling = "Data/Fields/ceiling.json";
        private List<FieldInfo> _sharedFields;
        private List<FieldInfo> _wallSpecificFields;
        private List<FieldInfo> _ceilingSpecificFields;

        private List<FieldInfo> _wallFields;
        private List<FieldInfo> _ceilingFields;

        private List<FieldInfo> GetSharedFields()
        {
            // If deserialising yields null, nothing is cached and the next call reads the file
            // again. The path is a plain concatenation, so BIMWizardPath must end with a directory
            // separator.
            return _sharedFields ?? (_sharedFields = JsonHelper.DeserializeObjectFromJsonFile<List<FieldInfo>>(BIMWizardLocation + filePathShared));
        }

        private List<FieldInfo> GetWallSpecificFields()
        {
            return _wallSpecificFields ?? (_wallSpecificFields = JsonHelper.DeserializeObjectFromJsonFile<List<FieldInfo>>(BIMWizardLocation + filePathWall));
        }

        private List<FieldInfo> GetCeilingSpecificFields()
        {
            return _ceilingSpecificFields ?? (_ceilingSpecificFields = JsonHelper.DeserializeObjectFromJsonFile<List<FieldInfo>>(BIMWizardLocation + filePathCeiling));
        }

        public IReadOnlyList<FieldInfo> GetWallFields()
        {
            // Union keeps the shared entries first and drops any specific entry that FieldInfo's
            // equality treats as a duplicate. Every caller receives the same cached list instance.
            return _wallFields ?? (_wallFields = GetSharedFields().Union(GetWallSpecificFields()).ToList());
        }

        public IReadOnlyList<FieldInfo> GetCeilingFields()
        {
            return _ceilingFields ?? (_ceilingFields = GetSharedFields().Union(GetCeilingSpecificFields()).ToList());
        }
    }
}
