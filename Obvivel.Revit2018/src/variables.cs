/*
 * Holds process-wide static state: the current Revit application and document objects, which
 * Command sets before a type is built, and the file paths for the installed bundle's resources and
 * the temporary folder.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.IO;

namespace Obvivel.Revit2018
{
    public static class variables //public static variable for easier access to properties for multiple windows, placed outside everything to make it universally accessible 
    {
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Application app;
        public static Document doc;
        /// <summary>
        /// Computed on each read; the paths below that use it are fixed once, when the class is
        /// first used.
        /// </summary>
        public static string ResourcesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins\\BIMWIZARD.bundle\\Contents\\Resources");
        public static string ImagePath => Path.Combine(ResourcesPath, "Media\\Images");
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, "Obvivel Material Data.R2018.dat");
        public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        /// <summary>
        /// Holds the user's shared parameter file path while Command swaps in the plugin's own
        /// file.
        /// </summary>
        public static string existingSharedParameterFilePath = "";
        
        public static string AppName = "Obvivel BIM Wizard";
        public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");
    }
}
