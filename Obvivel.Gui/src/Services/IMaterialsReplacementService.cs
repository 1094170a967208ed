/*
 * Contract for the Revit material list and for loading, saving and defaulting the map from managed
 * material names to their replacement names.
 */
using System.Collections.Generic;

namespace Obvivel.Gui.Services
{
    public interface IMaterialsReplacementService
    {
        List<string> GetLatestRevitMaterials();
        Dictionary<string, string> GetSavedMaterials();
        string GetSavedMaterialsSerialized();
        Dictionary<string, string> SetSavedMaterials(Dictionary<string, string> replacementsDictionary);
        Dictionary<string, string> GetDefaultMaterials();
    }
}
