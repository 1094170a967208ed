/*
 * Each getter reads one fixed JSON file under DirectoryHelper.BIMWizardPath and deserializes it
 * into a list. Fire ratings have their own item type, and the other nine lists share
 * MasColFixItem. The getters share only the base path, so they can be called in any order.
 */
using System.Collections.Generic;
using Obvivel.Gui.Models;
using Obvivel.Gui.Utilities;

namespace Obvivel.Gui.Services
{
    /// <summary>
    /// Loads the filter option lists from JSON files under the wizard folder. Each call reads its
    /// file again, so there is no caching.
    /// </summary>
    public class FilterService: IFilterService
    {
        /// <summary>
        /// Paths are built by plain string concatenation, so BIMWizardPath must end with a
        /// directory separator.
        /// </summary>
        string BIMWizardLocation = DirectoryHelper.BIMWizardPath;

        public IList<FireRating> GetFireRating()
        {
            // The relative part uses forward slashes, so the full path can mix separators; Windows
            // file APIs accept both kinds.
            return JsonHelper.DeserializeObjectFromJsonFile<List<FireRating>>(BIMWizardLocation + "Data/Filters/fire_rating.json");
        }
        public IList<MasColFixItem> GetMasonaryType()
        {
            // MasColFixItem is shared by nine lists, so any change to its shape must suit every
            // one of these files.
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/masonary_type.json");
        }

        public IList<MasColFixItem> GetColumnType()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/column_type.json");
        }
        public IList<MasColFixItem> GetFixingType()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/fixing_type.json");
        }
        public IList<MasColFixItem> GetEdgeProfile()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/edge_profile.json");
        }

        public IList<MasColFixItem> GetWallHeightCeilingPressure()
        {
            // The file name does not follow the method name, so search for
            // wall_ceiling_pressure.json when tracing where this list comes from.
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/wall_ceiling_pressure.json");
        }

        public IList<MasColFixItem> GetBcaBuildingClass()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/bca_building_class.json");
        }

        public IList<MasColFixItem> GetStudWidth()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/stud_width.json");
        }

        public IList<MasColFixItem> GetFramingConfiguration()
        {
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/framing_configuration.json");
        }

        public IList<MasColFixItem> GetFlooringType()
        {
            // A new filter list needs a file under Data/Filters and a getter like this one.
            // Callers that use IFilterService also need a matching interface member.
            return JsonHelper.DeserializeObjectFromJsonFile<List<MasColFixItem>>(BIMWizardLocation + "Data/Filters/flooring_type.json");
        }

    }
}
