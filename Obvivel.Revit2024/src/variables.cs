using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System;
using System.IO;
using Document = Autodesk.Revit.DB.Document;

namespace Obvivel.Revit2024
{
    /// <summary>
    /// Handles here are overwritten on every type creation call, so they reflect the last
    /// UIApplication passed in.
    /// </summary>
    public static class variables
    {
        // Common folder locations and paths
        public static string ResourcesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Autodesk\\ApplicationPlugins\\BIMWIZARD.bundle\\Contents\\Resources");

        public static string ImagePath => Path.Combine(ResourcesPath, "Media\\Images");
        /// <summary>
        /// Fields are computed once at type initialisation, unlike ImagePath, which is recomputed
        /// on each access.
        /// </summary>
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, "Obvivel Material Data.R2024.dat");
        public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        /// <summary>
        /// Single slot for the user's path while Obvivel's file is active; a nested swap would
        /// overwrite the saved path.
        /// </summary>
        public static string existingSharedParameterFilePath = @"";

        // Changeable, but default values.
        public static string AppName = "Obvivel BIM Wizard";
        /// <summary>
        /// Built from AppName once; changing AppName later does not move this folder.
        /// </summary>
        public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");

        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Application app;
        public static Document doc;
    }
}
