using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2024.Worker;
using Obvivel.Revit2024.Worker.ReadDB;
using System.Collections.Generic;
using static Obvivel.Revit2024.Worker.ReadDB.Program;

namespace Obvivel.Revit2024
{
    /// <summary>
    /// Manual mode: the methods below open and commit their own transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();

        /// <summary>
        /// Only captures the application and document handles into variables; it creates nothing.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //pull app/doc/uiapp/uidoc to set as global variables that can be accessed easily.
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            return Result.Succeeded;
        }

        /// <summary>
        /// Queues interactive placement of the new type, so the user places instances after this
        /// call returns. A null type is ignored.
        /// </summary>
        public static void DrawCeilingInProject(UIApplication uiapp,
            UIDocument uidoc, Document doc,
            CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
            }
        }

        public static void DrawWallInProject(UIApplication uiapp,
            UIDocument uidoc, Document doc,
            WallType wt)
        {
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }
        }

        /// <summary>
        /// Looks up the name first because Duplicate rejects a type name already in use, so
        /// repeated requests reuse the existing type.
        /// </summary>
        public static WallType CreateRevitWallType(
            UIApplication uiapp,
            UIDocument uidoc,
            Document doc,
            RevitElement revitElement,
            IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            WallType newWallType = null;
            newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);

            if (newWallType != null)
            {
                return newWallType;
            }

            // Tries each candidate base type until one builds successfully; if none exist or all
            // fail, null is returned.
            foreach (WallType wallTypeToDuplicate in RevitWorkerElements.GetBasicWallTypeToDuplicate(doc))
            {
                if (wallTypeToDuplicate != null)
                {
                    bool success = NewRevitWallType(doc, revitElement, materialReplacements, wallTypeToDuplicate, out newWallType);
                    if (success)
                    {
                        break;
                    }
                }
            }

            return newWallType;
        }

        /// <summary>
        /// Two transactions: the first duplicates the type and adds parameters while Obvivel's
        /// shared parameter file is active; the second sets the layers. When the layers are
        /// refused the half-built type is deleted, so its name is free for the next candidate. A
        /// failure in the first step restores the user's shared parameter file and is passed on.
        /// When building the layers throws, the half-built type is deleted and the exception is
        /// passed on.
        /// </summary>
        private static bool NewRevitWallType(Document doc, RevitElement revitElement,
            IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {
            //1) create new wall type, duplicate basic wall type
            using (Transaction transaction = new Transaction(doc, "Creating Wall"))
            {
                transaction.Start();
                // The user's shared parameter file path is saved here and restored when the
                // first step fails or the layer step either commits or fails.
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;
                    RevitWorkerElements.BlankAllParameterValues(newWallType);
                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                    transaction.Commit();
                }
                catch (System.Exception)
                {
                    // A step that throws gives back the user's shared parameter file before the
                    // error is passed on; leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }
            
            //2) create wall layers in new type
            using (Transaction transaction = new Transaction(doc, "Adding Wall Layers"))
            {
                // Materials must exist before the layers that reference them are built.
                CompoundStructure myCS;
                try
                {
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

                    //3) create associated wall layers and scaffold assembly
                    myCS = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch (System.Exception)
                {
                    // The user's file is restored and the half-built type deleted before the
                    // exception is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction cleanupTransaction = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTransaction.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTransaction.Commit();
                    }
                    throw;
                }
                
                transaction.Start();
                try
                {
                    //assign new wall type 
                    newWallType.SetCompoundStructure(myCS);

                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    transaction.Commit();
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    // Disposing the started, uncommitted transaction rolls it back; it has to be
                    // closed before the clean-up transaction can start.
                    transaction.Dispose();
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction cleanupTransaction = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTransaction.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTransaction.Commit();
                    }
                    newWallType = null;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses a single base ceiling type; if none is found, null is returned. As for walls, a
        /// failure in SetCompoundStructure rolls back the layer change, deletes the type and
        /// returns null; when building the layers throws, the type is deleted and the exception is
        /// passed on.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(
            UIApplication uiapp,
            UIDocument uidoc,
            Document doc,
            RevitElement revitElement,
            IDictionary<string, string> materialReplacements)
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

            //1) create new ceiling type, duplicate basic ceiling type
            CeilingType ceilingTypeToDuplicate = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);

            if (ceilingTypeToDuplicate != null)
            {
                using (Transaction transaction = new Transaction(doc, "Create Ceiling"))
                {
                    transaction.Start();
                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        newCeilingType = ceilingTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;
                        RevitWorkerElements.BlankAllParameterValues(newCeilingType);
                        RevitWorkerElements.AddParameters(doc, newCeilingType, revitElement);
                        RevitWorkerElements.AddParametersCeiling(doc, newCeilingType, revitElement);

                        transaction.Commit();
                    }
                    catch (System.Exception)
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }

                //2) create ceiling layers in new type
                using (Transaction transaction = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    // Ceilings share the wall-layer material helper.
                    CompoundStructure myCS;
                    try
                    {
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

                        //3) create associated ceiling layers and scaffold assembly
                        myCS = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, newCeilingType);
                    }
                    catch (System.Exception)
                    {
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction cleanupTransaction = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTransaction.Start();
                            doc.Delete(newCeilingType.Id);
                            cleanupTransaction.Commit();
                        }
                        throw;
                    }
                    transaction.Start();
                    try
                    {
                        //assign new ceiling type 
                        newCeilingType.SetCompoundStructure(myCS);
                    }
                    catch (System.Exception e)
                    {
                        System.Console.WriteLine(e);
                        transaction.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction cleanupTransaction = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTransaction.Start();
                            doc.Delete(newCeilingType.Id);
                            cleanupTransaction.Commit();
                        }
                        return null;
                    }
                    // Restores the user's shared parameter file once the layers are set; the catch
                    // restores it before its clean-up.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    transaction.Commit();
                }
            }

            return newCeilingType;
        }
    }
}
