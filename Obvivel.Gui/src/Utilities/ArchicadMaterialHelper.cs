using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Reads the ArchiCAD material library and writes its attributes as attribute-file XML.
    /// </summary>
    public static class ArchicadMaterialHelper
    {
        private const string LibraryFile = "materials.json";

        /// <summary>
        /// The library entry for a layer's material: BuildingMaterial, Material (the surface) and
        /// Fill, each an ExpandoObject whose values are the strings of the library (Name, Index and
        /// the attribute's other elements). An unknown name throws KeyNotFoundException.
        /// </summary>
        public static dynamic GetMaterialGroupByName(string materialName)
        {
            var library = JsonConvert.DeserializeObject<Dictionary<string, ExpandoObject>>(
                File.ReadAllText(DirectoryHelper.ArchicadMaterialsFolderPath + LibraryFile), new ExpandoObjectConverter());
            return library[materialName];
        }

        /// <summary>
        /// One attribute as an XML element named elementName; "@" members become XML attributes.
        /// Elements keep the library's order, one per indented line: a surface's FillIndex is
        /// followed by its Index, so the Name that ModifyMaterialsXml appends to it stays inside.
        /// </summary>
        public static string SerializeToXml(object attribute, string elementName)
        {
            return JsonConvert.DeserializeXNode(JsonConvert.SerializeObject(attribute), elementName).ToString();
        }

        /// <summary>
        /// Copies the folder with its sub-folders into target, overwriting files that exist.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            target.Create();
            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
            foreach (var subFolder in source.GetDirectories())
            {
                CopyAll(subFolder, target.CreateSubdirectory(subFolder.Name));
            }
        }
    }
}
