using System;
using System.IO;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Where the program's data lives. BIMWizardPath is the installation folder that also holds
    /// the database (see Repository) and ends with a separator, because callers append relative
    /// paths with +. The user's own files live under the roaming application data folder.
    /// </summary>
    public static class DirectoryHelper
    {
        public static string BIMWizardPath => Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432"), @"BELRITRO\BIMWizard\");

        public static string UserFolderDbPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BELRITRO\BIMWizard\UserFolders.json");

        public static string MaterialsReplacementDbPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BELRITRO\BIMWizard\MaterialsReplacement.json");

        /// <summary>
        /// The ArchiCAD material library: materials.json, one building material, surface and fill
        /// per material name. The whole folder is copied beside an exported attribute file.
        /// </summary>
        public static string ArchicadMaterialsFolderPath => BIMWizardPath + @"Data\ArchicadMaterials\";
    }
}
