using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2015.Worker.ReadDB;
using Obvivel.Revit2015.Worker;

namespace Obvivel.Revit2015
{
    /// <summary>
    /// Static state shared by all commands. Each CreateRevit*Type call and Execute overwrites the
    /// UI and document fields.
    /// </summary>
    public static class variables
    {
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Autodesk.Revit.ApplicationServices.Application app;
        public static Document doc;

        public static string ResourcesPath
        {
            get
            {
                // Resolves to the bundle resources under ProgramData, for example
                // C:\ProgramData\Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources.
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                  "Autodesk\\ApplicationPlugins\\BIMWIZARD.bundle\\Contents\\Resources");
            }
        }
        public static string ImagePath
        {
            get
            {
                return System.IO.Path.Combine(ResourcesPath, "Media\\Images");
            }
        }
        /// <summary>
        /// Static initializers, so these paths are computed once when the type is first used.
        /// </summary>
        public static string RevitFamilyDataPath = System.IO.Path.Combine(ResourcesPath, "Obvivel Material Data.R2015.dat");
        public static string ObvivelSharedParameterFilePath = System.IO.Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        /// <summary>
        /// Holds the user's shared parameter file while the Obvivel file is swapped in. Because it
        /// is a single static field, only one type creation can be in progress at a time.
        /// </summary>
        public static string existingSharedParameterFilePath = "";

        public static string AppName = "Obvivel BIM Wizard";

        /// <summary>
        /// For example %TEMP%\Obvivel BIM Wizard.
        /// </summary>
        public static string TempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AppName);

        public static string TempRevitMaterialPath = System.IO.Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");

    }
    /// <summary>
    /// The external command only captures the Revit context. Type creation and placement are static
    /// helpers that the worker calls.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;
            return Result.Succeeded;
        }

        /// <summary>
        /// The placement request is posted and runs after the current API call returns, not
        /// immediately.
        /// </summary>
        public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Document doc,CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
            }
        }

        public static void DrawWallInProject(UIApplication uiapp,UIDocument uidoc, Document doc, WallType wt)
        {
            // do next command with that wall type selected
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }
            
        }

        /// <summary>
        /// An existing type with the same name is returned as is, which avoids duplicating a name
        /// that already exists. Otherwise each candidate base type is tried in turn until one
        /// accepts the layers. Returns null if none does.
        /// </summary>
        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc,Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            WallType wtNew = null;
            wtNew =RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);
            if (wtNew!=null)
            {
                return wtNew;
            }
            foreach (WallType wt in RevitWorkerElements.GetBasicWallTypeToDuplicate(doc))
            {
                if(wt!=null)
                {
                    if (NewRevitWallType(doc, revitElement, materialReplacements,wt,out wtNew))
                        break;
                }
            }
            return wtNew;
        }
        /// <summary>
        /// Works in two transactions. The first duplicates the type and sets its parameters; the
        /// second applies the layers. If the layers are rejected, the new type is deleted and false
        /// is returned so the caller can try the next base type. A step that throws restores the
        /// user's shared parameter file, deletes a half-built type and passes the error on.
        /// </summary>
        private static bool NewRevitWallType(Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements,WallType wallTypeToDuplicate,out WallType newWallType)
        {
            //creates walltype set parameters
            using (Transaction txCreateWallType = new Transaction(doc, "Creating Wall"))
            {
                txCreateWallType.Start();
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                // Parameters are bound through the Obvivel shared parameter file. The user's file
                // is restored on the success path and on every failure path below.
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

                    // Clears the values copied from the base type so only the Obvivel values remain.
                    RevitWorkerElements.BlankAllParameterValues(newWallType);
                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                    txCreateWallType.Commit();
                }
                catch
                {
                    // The error is passed on, and leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            //Create wall layers
            using (Transaction txSetWallLayers = new Transaction(doc, "Adding Wall Layers"))
            {
                CompoundStructure structure;
                try
                {
                    //Create materials for Revit wall. First create materials, then use them in next step.
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                    // Materials are created first because the layers reference them. Both happen
                    // before this transaction starts.
                    structure = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch
                {
                    // A failure here also restores the user's file and deletes the half-built type
                    // before the error is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    using (Transaction txDelete = new Transaction(doc, "Clean up Wall Type"))
                    {
                        txDelete.Start();
                        doc.Delete(newWallType.Id);
                        txDelete.Commit();
                    }
                    throw;
                }

                txSetWallLayers.Start();

                try
                {
                    newWallType.SetCompoundStructure(structure);
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    txSetWallLayers.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    // Disposing the uncommitted transaction rolls it back. This has to happen
                    // before the clean-up transaction can start on the same document.
                    txSetWallLayers.Dispose();
                    using (Transaction txDelete = new Transaction(doc, "Clean up Wall Type"))
                    {
                        txDelete.Start();
                        doc.Delete(newWallType.Id);//should delete type and layers if setting failed.
                        txDelete.Commit();
                    }
                    newWallType = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses a single base type. As for walls, if the layers are rejected the new type is
        /// deleted, and null is returned.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;
            CeilingType ctNew = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);
            if(ctNew != null)
            {
                return ctNew;
            }
            // If no base ceiling type is found, the method returns null and nothing is created.
            CeilingType ct = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);
            if (ct != null)
            {
                //Create Ceiling Type and set parameters
                using (Transaction txCreateCeilingType = new Transaction(doc, "Create Ceiling"))
                {
                    txCreateCeilingType.Start();
                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        ctNew = ct.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;

                        RevitWorkerElements.BlankAllParameterValues(ctNew);
                        RevitWorkerElements.AddParameters(doc, ctNew, revitElement);
                        RevitWorkerElements.AddParametersCeiling(doc, ctNew, revitElement);

                        txCreateCeilingType.Commit();
                    }
                    catch
                    {
                        // As for walls, the user's file comes back before the error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }

                //Create ceiling layers
                using (Transaction txSetCeilingLayers = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    CompoundStructure ctStructure;
                    try
                    {
                        //Create materials for Revit ceiling. First create materials, then use them in next step.
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement,materialReplacements);
                        ctStructure = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, ctNew);
                    }
                    catch
                    {
                        // As for walls, the user's file comes back and the half-built type is
                        // deleted before the error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction txDelete = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            txDelete.Start();
                            doc.Delete(ctNew.Id);
                            txDelete.Commit();
                        }
                        throw;
                    }

                    txSetCeilingLayers.Start();

                    try
                    {
                        ctNew.SetCompoundStructure(ctStructure);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        // Disposing the uncommitted transaction rolls it back before the clean-up.
                        txSetCeilingLayers.Dispose();
                        using (Transaction txDelete = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            txDelete.Start();
                            doc.Delete(ctNew.Id);
                            txDelete.Commit();
                        }
                        return null;
                    }
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    txSetCeilingLayers.Commit();
                }
            }
            return ctNew;
        }
    }
}
