/*
 * Builds the property map exported to Revit for a wall or ceiling, renaming RevitFamilyTypeName
 * from the naming fields set in settings for that element type.
 */
using System.Collections.Generic;
using RevitPlugin.Services.Communications;
using Obvivel.Gui.Models;

namespace Obvivel.Gui.Utilities.RevitExporter
{
    internal class WallExporter : IRevitDataExporter<Models.Wall>
    {
        private readonly Services.ISettingsService _settingsService;
        private readonly Services.IWallService _wallService;

        public WallExporter(Services.ISettingsService settingsService, Services.IWallService wallService)
        {
            _settingsService = settingsService;
            _wallService = wallService;
        }

        /// <summary>
        /// Every element type other than Wall, ceilings included, uses the ceiling naming fields.
        /// </summary>
        private Models.CustomTypeName GetWallNameFields(Models.Wall obj)
        {
            if (_wallService.GetElementType(obj) == ElementType.Wall)
            {
                return _settingsService.GetWallNameFields();
            }
            else
            {
                return _settingsService.GetCeilingNameFields();
            }
        }

        public Dictionary<string, string> ExportData(Models.Wall obj)
        {
            var properties = obj.Properties;
            properties.TryGetValue("RevitFamilyTypeName", out string oldName);
            var newName = obj.GenerateName(GetWallNameFields(obj));
            // Renames only when the generated name is non-blank and differs; the dictionary is
            // copied first so the Wall's own Properties stay unchanged, while otherwise the
            // original dictionary itself is returned.
            if (!string.IsNullOrWhiteSpace(newName) && oldName != newName)
            {
                properties = new Dictionary<string, string>(properties);
                properties["RevitFamilyTypeName"] = newName;
            }
            return properties;
        }
    }
}
