using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace Obvivel.Revit2018
{
    /// <summary>
    /// Manual mode: each creation method below opens and commits its own transactions. Execute only
    /// records the Revit context.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<String> noMaterialList = new List<string>();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;
            return Result.Succeeded;
        }

        /// <summary>
        /// Placement is posted rather than run here. Revit starts the interactive placement after
        /// the current API call returns.
        /// </summary>
        public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Document doc, CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
            }
        }

        public static void DrawWallInProject(UIApplication uiapp, UIDocument uidoc, Document doc, WallType wt)
        {
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }
        }

        /// <summary>
        /// A type that already has the requested name is reused, so repeated requests never try to
        /// duplicate onto an existing name. Otherwise each basic wall type is tried in turn until
        /// one succeeds. The result is null if all of them fail.
        /// </summary>
        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            WallType CreatedWallType = null;
            CreatedWallType = Worker.RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);
            if (CreatedWallType != null)
                return CreatedWallType;

            var basicWallTypes = Worker.RevitWorkerElements.GetBasicWallTypeToDuplicate(doc);
            foreach (var wallType in basicWallTypes)
            {
                if (wallType == null)
                    continue;

                if (NewRevitWallType(doc, revitElement, materialReplacements, wallType, out CreatedWallType))
                    break;
            }
            
            return CreatedWallType;
        }

        /// <summary>
        /// Works in two committed steps. The first step duplicates the type and fills in its
        /// parameters. The second step sets the layers. If the layers are refused, the type from the
        /// first step is deleted and false is returned, so the caller can try the next base type.
        /// If the first step throws, it is rolled back and the exception is passed on; if building
        /// the layers throws, the type is deleted and the exception is passed on. The user's shared
        /// parameter file is restored on each of these paths.
        /// </summary>
        private static bool NewRevitWallType(Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {
            using (Transaction transaction = new Transaction(doc, "Creating Wall"))
            {
                transaction.Start();
                // Saves the user's shared parameter file before switching to the add-in's file.
                // The parameters added below are read from the add-in's file.
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

                    // Values inherited from the duplicated base type are cleared before the supplier's
                    // values are written.
                    Worker.RevitWorkerElements.BlankAllParameterValues(newWallType);
                    Worker.RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    Worker.RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // A step that throws gives back the user's shared parameter file before the
                    // error is passed on; leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            using (Transaction transaction = new Transaction(doc, "Adding Wall Layers"))
            {
                // Materials are created before the compound structure is built, so the layers can
                // refer to them.
                CompoundStructure cs;
                try
                {
                    Worker.RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                    cs = Worker.RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch (Exception)
                {
                    // The user's file is restored and the type from the first step deleted before
                    // the exception is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction newTransaction = new Transaction(doc, "Clean up Wall Type"))
                    {
                        newTransaction.Start();
                        doc.Delete(newWallType.Id);
                        newTransaction.Commit();
                    }
                    throw;
                }

                transaction.Start();
                try
                {
                    newWallType.SetCompoundStructure(cs);
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // Disposing the uncommitted transaction rolls back the failed layer change
                    // before the cleanup transaction starts.
                    transaction.Dispose();
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    
                    using (Transaction newTransaction = new Transaction(doc, "Clean up Wall Type"))
                    {
                        newTransaction.Start();
                        // Deletes the type committed in the first step. Without this, a half-built
                        // type would keep the requested name.
                        doc.Delete(newWallType.Id);
                        newTransaction.Commit();
                    }
                    newWallType = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only one base ceiling type is tried, and the result is null if none exists. As for
        /// walls, refused layers are rolled back, the new type is deleted and the result is null;
        /// if building the layers throws, the new type is deleted and the exception is passed on.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            CeilingType newCeilingType = Worker.RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);
            if (newCeilingType != null)
                return newCeilingType;

            

            var basicCeilingType = Worker.RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);
            if (basicCeilingType != null)            
            {
                using (Transaction transaction = new Transaction(doc, "Create Ceiling"))
                {
                    transaction.Start();
                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        newCeilingType = basicCeilingType.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;

                        Worker.RevitWorkerElements.BlankAllParameterValues(newCeilingType);
                        Worker.RevitWorkerElements.AddParameters(doc, newCeilingType, revitElement);
                        Worker.RevitWorkerElements.AddParametersCeiling(doc, newCeilingType, revitElement);
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }

                using (Transaction transaction = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    // Ceilings use the same layer-material creation as walls.
                    CompoundStructure cs;
                    try
                    {
                        Worker.RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                        cs = Worker.RevitWorkerElements.CreateCeilingLayers(doc, revitElement, newCeilingType);
                    }
                    catch (Exception)
                    {
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction newTransaction = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            newTransaction.Start();
                            doc.Delete(newCeilingType.Id);
                            newTransaction.Commit();
                        }
                        throw;
                    }

                    transaction.Start();
                    try
                    {
                        newCeilingType.SetCompoundStructure(cs);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        transaction.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                        using (Transaction newTransaction = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            newTransaction.Start();
                            doc.Delete(newCeilingType.Id);
                            newTransaction.Commit();
                        }
                        return null;
                    }
                    // Runs once the layers are set. The catch above restores the user's shared
                    // parameter file before its clean-up.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    transaction.Commit();
                }
            }
            return newCeilingType;
        }
    }
}
