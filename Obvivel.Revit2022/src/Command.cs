#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Collections;
using ImgSrc = System.String;
using ImgStreamRsc = System.IO.Stream;
using StreamReader = System.IO.StreamReader;
using Debug = System.Diagnostics.Debug;
using File = System.IO.File;
using Obvivel.Revit2022.Worker.ReadDB;
using Obvivel.Revit2022.Worker;
using RevitPlugin.Adapter.R2022;
using Obvivel.Revit2022.Worker.ExportDB;
#endregion

namespace Obvivel.Revit2022
{
    /// <summary>
    /// Process-wide paths and the last-used Revit handles. Every create call overwrites the handles
    /// with the current application.
    /// </summary>
    public static class variables
    {
        // Set application data paths
        public static string ResourcesPath => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins\\BIMWIZARD.bundle\\Contents\\Resources");
        public static string ImagePath => System.IO.Path.Combine(ResourcesPath, "Media\\Images");
        /// <summary>
        /// This field and the next are set once from ResourcesPath, while ResourcesPath and
        /// ImagePath are recomputed on each read.
        /// </summary>
        public static string RevitFamilyDataPath = System.IO.Path.Combine(ResourcesPath, "Obvivel Material Data.R2022.dat");
        public static string ObvivelSharedParameterFilePath = System.IO.Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        /// <summary>
        /// Holds the user's shared parameter file path while the Obvivel file is swapped in, so it
        /// can be put back after the type is built.
        /// </summary>
        public static string existingSharedParameterFilePath = "";

        // static revit uiapp, uidoc, app, doc variables
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Autodesk.Revit.ApplicationServices.Application app;
        public static Document doc;

        // Temporary folder data for export
        public static string AppName = "Obvivel BIM Wizard";
        /// <summary>
        /// Per-user temp folder named after the app; the bundle data copy is placed inside it.
        /// </summary>
        public static string TempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = System.IO.Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");
    }

    /// <summary>
    /// Manual transaction mode: every model change below opens its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public static List<Autodesk.Revit.DB.Material> docMaterialsList = new List<Autodesk.Revit.DB.Material>();
        public static List<string> noMaterialList = new List<string>();
        #region Implementation of IExternalCommand
        /// <summary>
        /// Only records the current application and document in variables; it changes nothing in
        /// the model.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            return Result.Succeeded;
        }
        /// <summary>
        /// Asks Revit to start interactive placement of the type. The user places it after this
        /// returns.
        /// </summary>
        public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Autodesk.Revit.DB.Document doc, CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
            }
        }
        public static void DrawWallInProject(UIApplication uiapp, UIDocument uidoc, Autodesk.Revit.DB.Document doc, WallType wt)
        {
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }
        }

        /// <summary>
        /// An existing type with the same name is returned unchanged, so a repeated request neither
        /// duplicates nor updates it. Otherwise each candidate base type is tried in order until
        /// one yields a complete type, and the result is null if all fail.
        /// </summary>
        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Autodesk.Revit.DB.Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            List<int> materialIds = new List<int>();

            WallType newWallType = null;
            newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);
            if (newWallType != null)
            {
                return newWallType;
            }

            // Get Basic Wall Type to Duplicate
            var wallTypesToDuplicate = RevitWorkerElements.GetBasicWallTypeToDuplicate(doc);
            foreach (var wt in wallTypesToDuplicate)
            {
                if (wt == null)
                {
                    continue;
                }
                else if (NewRevitWallType(doc, revitElement, materialReplacements, wt, out newWallType))
                {
                    break;
                }
            }

            return newWallType;
        }

        /// <summary>
        /// The first transaction duplicates the base type and sets its parameters, and the second
        /// applies the layer structure. A failure in the second deletes the duplicated type in a
        /// third transaction. Every failure puts the user's shared parameter file back, and one
        /// that throws is passed on.
        /// </summary>
        private static bool NewRevitWallType(Autodesk.Revit.DB.Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {
            using (Transaction transaction = new Transaction(doc, "Creating Wall"))
            {
                // Start Transaction

                transaction.Start();

                // The original path is saved before the application's shared parameter file is
                // switched to the Obvivel file for the parameter steps.
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    // Duplicate throws if the name is already used by a type; the name check in the
                    // caller avoids that case.
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;
                    // Blanking comes before Obvivel values are written, so values from the base type
                    // do not carry over.
                    RevitWorkerElements.BlankAllParameterValues(newWallType);
                    // Assign parameter to wall type
                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                    // Commit Transaction
                    transaction.Commit();
                }
                catch
                {
                    // A step that throws gives back the user's shared parameter file before the
                    // error is passed on; leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            using (Transaction transLayer = new Transaction(doc, "Adding Wall Layers"))
            {
                CompoundStructure wallCs;
                try
                {
                    // Layer materials are set up before CreateWallLayers builds the structure, and
                    // outside transLayer.
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                    // Create Wall Layers
                    wallCs = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch
                {
                    // A failure here also restores the user's shared parameter file and removes
                    // the incomplete wall type before the error is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction transCleanup = new Transaction(doc, "Clean up Wall Type"))
                    {
                        transCleanup.Start();
                        doc.Delete(newWallType.Id);
                        transCleanup.Commit();
                    }
                    throw;
                }
                // Start Transaction
                transLayer.Start();
                // Assign wall layers to the wall
                try
                {
                    newWallType.SetCompoundStructure(wallCs);
                    // The user's shared parameter file is restored before committing.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    // Commit Transaction
                    transLayer.Commit();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // Disposing the started transaction rolls it back. Only then can the cleanup
                    // transaction start, since a document allows one open transaction.
                    transLayer.Dispose();
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    // Remove the incomplete wall type
                    using (Transaction transCleanup = new Transaction(doc, "Clean up Wall Type"))
                    {
                        transCleanup.Start();
                        doc.Delete(newWallType.Id);
                        transCleanup.Commit();
                    }
                    // False tells the caller to try the next candidate base type.
                    newWallType = null;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same pattern as walls, but with a single base type. If none is found, or its layer
        /// structure fails, no type is kept and null is returned.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Autodesk.Revit.DB.Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            CeilingType newCeilingType = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);

            if (newCeilingType != null)
            {
                return newCeilingType;
            }

            // Get Basic Ceiling Type to Duplicate
            var ceilingTypeToDuplicate = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);
            if (ceilingTypeToDuplicate != null)
            {
                using (Transaction transaction = new Transaction(doc, "Create Ceiling"))
                {
                    // Start Transaction

                    transaction.Start();

                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        newCeilingType = ceilingTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;
                        RevitWorkerElements.BlankAllParameterValues(newCeilingType);
                        // Assign parameter to ceiling type
                        RevitWorkerElements.AddParameters(doc, newCeilingType, revitElement);
                        RevitWorkerElements.AddParametersCeiling(doc, newCeilingType, revitElement);

                        // Commit Transaction
                        transaction.Commit();
                    }
                    catch
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }

                using (Transaction transLayer = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    CompoundStructure ceilingCs;
                    try
                    {
                        // Ceilings reuse the wall layer material step.
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

                        // Create Ceiling Layers

                        ceilingCs = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, newCeilingType);
                    }
                    catch
                    {
                        // As for walls, the user's file comes back and the incomplete ceiling type
                        // is removed before the error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction transCleanup = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            transCleanup.Start();
                            doc.Delete(newCeilingType.Id);
                            transCleanup.Commit();
                        }
                        throw;
                    }
                    // Start Transaction
                    transLayer.Start();
                    // Assign Ceiling layers to the ceiling
                    try
                    {
                        newCeilingType.SetCompoundStructure(ceilingCs);
                    }
                    catch (Exception ex)
                    {
                        // As for walls, a failed SetCompoundStructure rolls back and the
                        // duplicated ceiling type is deleted, so null is returned.
                        Console.WriteLine(ex);
                        transLayer.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        // Remove the incomplete ceiling type
                        using (Transaction transCleanup = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            transCleanup.Start();
                            doc.Delete(newCeilingType.Id);
                            transCleanup.Commit();
                        }
                        return null;
                    }
                    // Reached only when the layers were set.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    // Commit Transaction
                    transLayer.Commit();

                }
            }

            return newCeilingType;
        }

        #endregion
    }
}
