using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Obvivel.Revit2021.Worker;
using Obvivel.Revit2021.Worker.ReadDB;
using Obvivel.Revit2021.Worker.ReadRevitFamily;
using RevitPlugin.Adapter.R2021;

namespace Obvivel.Revit2021
{
    /// <summary>
    /// Shared static state, overwritten by every command run and by every wall or ceiling type
    /// creation. Readers see whichever document was set last.
    /// </summary>
    public static class variables
    {
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Application app;
        public static Document doc;
        public static string ResourcesPath
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources"); }
        }
        public static string ImagePath
        {
            get { return Path.Combine(ResourcesPath, @"Media\Images"); }
        }

        /// <summary>
        /// Holds the user's shared parameter file path while it is swapped for the Obvivel file
        /// during type creation. The path is restored after the layers are set.
        /// </summary>
        public static string existingSharedParameterFilePath = "";
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, @"Obvivel Material Data.R2021.dat");
        public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, @"Obvivel_SharedParameterFile.txt");
        public static string AppName = @"Obvivel BIM Wizard";
        public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, @"ObvivelMaterialData.rfa");
    }

    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            return Result.Succeeded;
        }

        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();

        public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Document doc, CeilingType newCeilingType)
        {
            // The placement request is only queued. Revit starts placing the type once control
            // returns to it.
            if (newCeilingType != null)
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
        }

        public static void DrawWallInProject(UIApplication uiapp, UIDocument uidoc, Document doc, WallType wt)
        {
            if (wt != null)
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
        }

        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            //Determine if we should create a new wall type or was it already found and should be used
            WallType newWallType = null;

            // A type whose name already exists is returned as it is. Its layers and parameters are
            // not updated.
            newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);

            if (newWallType != null)
            {
                return newWallType;
            }

            // Base types are tried in order until one can be duplicated and given its layers. If
            // the list is empty or every attempt fails, the method returns null.
            foreach (var wallTypeToDuplicate in RevitWorkerElements.GetBasicWallTypeToDuplicate(doc))
            { 
                if (wallTypeToDuplicate != null)
                {
                    if (NewRevitWallType(doc, revitElement, materialReplacements, wallTypeToDuplicate, out newWallType))
                    {
                        break;
                    }
                }
            }

            return newWallType;
        }

        static bool NewRevitWallType(Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {
            using (Transaction trans = new Transaction(doc, "Creating Wall"))
            {
                trans.Start();

                // The current shared parameter file is saved before switching. This lets
                // AddParameters bind the Obvivel parameters and lets the user's file be restored
                // afterwards.
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    //wallTypeToDuplicate or Basic Wall can be used as a base to finalize the wall features like SPAN Dimensions, Double Sided
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

                    // Values copied from the base type are blanked before the Obvivel parameters are
                    // set, so none carry over into the new type.
                    RevitWorkerElements.BlankAllParameterValues(newWallType);

                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                    trans.Commit();
                }
                catch (Exception)
                {
                    // A step that throws gives back the user's shared parameter file before the
                    // error is passed on; leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            using (Transaction trx = new Transaction(doc, "Adding Wall Layers"))
            {
                // Layer materials must exist before CreateWallLayers builds a compound structure
                // that refers to them.
                CompoundStructure cs;
                try
                {
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                    cs = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch (Exception)
                {
                    // A failure here also restores the user's file and deletes the half-built type
                    // before the exception is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction trans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        trans.Start();
                        doc.Delete(newWallType.Id);
                        trans.Commit();
                    }
                    throw;
                }

                trx.Start();

                try
                {
                    newWallType.SetCompoundStructure(cs);
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    trx.Commit();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                    // The layer transaction is disposed before the clean-up transaction starts, so
                    // the two are never open at once. The half-built type is deleted so the next
                    // base type can reuse the same name.
                    trx.Dispose();
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction trans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        trans.Start();
                        doc.Delete(newWallType.Id);
                        trans.Commit();
                    }

                    newWallType = null;
                    // Returning false makes the caller try the next base type.
                    return false;
                }
            }

            return true;
        }

        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            CeilingType ct = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);

            //If we found it, return the ceiling so it can be placed.
            if (ct != null)
            {
                return ct;
            }

            // Ceilings have only one base candidate. When there is none, the method returns null
            // and nothing is created. When its layers are refused, the duplicated type is deleted
            // and null is returned.
            CeilingType firstCeilingType = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);

            if (firstCeilingType != null)
            {
                using (Transaction trans = new Transaction(doc, "Create Ceiling"))
                {
                    trans.Start();

                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        ct = firstCeilingType.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;

                        RevitWorkerElements.BlankAllParameterValues(ct);

                        RevitWorkerElements.AddParameters(doc, ct, revitElement);
                        RevitWorkerElements.AddParametersCeiling(doc, ct, revitElement);

                        trans.Commit();
                    }
                    catch (Exception)
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }

                using (Transaction trx = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    CompoundStructure cs;
                    try
                    {
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                        cs = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, ct);
                    }
                    catch (Exception)
                    {
                        // As for walls, the user's file is restored and the half-built type deleted
                        // before the exception is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction trans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            trans.Start();
                            doc.Delete(ct.Id);
                            trans.Commit();
                        }
                        throw;
                    }

                    trx.Start();

                    // As for walls, a refused layer set rolls back and the duplicated type is
                    // deleted.
                    try
                    {
                        ct.SetCompoundStructure(cs);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex);
                        trx.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction trans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            trans.Start();
                            doc.Delete(ct.Id);
                            trans.Commit();
                        }
                        return null;
                    }

                    // The user's shared parameter file is restored once the layers are applied.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    trx.Commit();
                }
            }

            return ct;
        }
    }
}
