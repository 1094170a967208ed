/*
 * Handles requests from the queue and builds Revit wall and ceiling types from database records.
 * ObvivelRevitWorker.DoWork turns the request data into a RevitElement and hands it to Command,
 * which first looks for an existing type of the same name. Otherwise, Command duplicates a basic
 * type in one transaction and sets its layer structure in a second. While a type is being built,
 * the application's shared parameter file is switched to the plugin's file and put back before
 * creation leaves, whether it succeeds, is refused or throws. Paint also posts a placement request
 * for the type. The static class variables holds the UI handles that each create call overwrites,
 * plus the resource and temp paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2023;
using RevitPlugin.Adapter.R2023.Helpers;
using RevitPlugin.Adapter.R2023.Worker;
using RevitPlugin.Services.Communications;
using Document = Autodesk.Revit.DB.Document;
using Obvivel.Revit2023.Worker.ReadDB;
using Application = Autodesk.Revit.ApplicationServices.Application;
using RevitWorkerElements = Obvivel.Revit2023.Worker.RevitWorkerElements;
using Autodesk.Revit.Attributes;

namespace Obvivel.Revit2023
{
    

    /// <summary>
    /// Handles requests from the companion app. Paint and Save create wall or ceiling
    /// types, and GetAvailableMaterials returns the material names.
    /// </summary>
    public class ObvivelRevitWorker : RevitWorker
    {
        /// <summary>
        /// The base call comes first because the code after it reads RevitUIApp.
        /// </summary>
        public override void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc,
            Dictionary<string, string> additionalData)
        {
            base.DoWork(uiApp, action, getDataFunc,additionalData);
            // When no project is active, ActiveDocument keeps whatever value it held before.
            if(RevitUIApp.ActiveUIDocument != null) { ActiveDocument = RevitUIApp.ActiveUIDocument.Document; }

            // With no document, the request data is never read and no type is built.
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }

            var revitUiApp = RevitUIApp;
            var revitUiDocument = revitUiApp.ActiveUIDocument;
            var revitApp = revitUiApp.Application;
            var revitDocument = revitUiDocument.Document;
            // The data function is called only after the document check, so the request payload is
            // pulled only when it can be used.
            var dictionary = getDataFunc();


            // RevitElementType selects the wall or ceiling branch below. Any other type falls
            // through both branches and does nothing.
            var element = Program.ConvertDbObjectToRevitElement(dictionary.Dictionary);

            if (RevitAction.Paint.Equals(action))
            {
                var materialReplacements = new Dictionary<string, string>();
                // With additionalData null, the replacements stay empty. Otherwise the key
                // "materialReplacements" must be present and must hold a JSON object of string
                // pairs, such as {"A":"B"}.
                if (additionalData != null)
                {
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                // Paint creates or reuses the type and then starts placement. Save,
                // below, only creates the type.
                if (element.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    // Returns the existing type of that name, a newly built one, or null when no
                    // candidate could be built. Placement happens only when the result is not
                    // null.
                    var newWallType = Command.CreateRevitWallType(revitUiApp, revitUiDocument, revitDocument, element, materialReplacements);
                    if (newWallType != null)
                    {
                        Command.DrawWallInProject(revitUiApp, revitUiDocument, revitDocument, newWallType);
                    }
                }

                // These are separate ifs, not else-if. A record can match only one value, so at
                // most one branch runs.
                if (element.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    var newCeilingType = Command.CreateRevitCeilingType(revitUiApp, revitUiDocument, revitDocument, element, materialReplacements);
                    if (newCeilingType != null)
                    {
                        Command.DrawCeilingInProject(revitUiApp, revitUiDocument, revitDocument, newCeilingType);
                    }
                }
            }
            else if (RevitAction.Save.Equals(action))
            {
                // Parsed exactly as for Paint.
                var materialReplacements = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                if (element.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    // The type returned is discarded. Save leaves the type in the project without
                    // starting placement.
                    Command.CreateRevitWallType(revitUiApp, revitUiDocument, revitDocument, element, materialReplacements);
                }

                if (element.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    Command.CreateRevitCeilingType(revitUiApp, revitUiDocument, revitDocument, element, materialReplacements);
                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials returns data, as a JSON array of names such as
        /// ["Concrete","Gypsum"]. Every other action returns null.
        /// </summary>
        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            // Same order as DoWork: the base call runs before RevitUIApp is read.
            base.DoGet(uiApp, action);
            var revitUiApp = RevitUIApp;
            var revitUiDocument = revitUiApp.ActiveUIDocument;
            // With no project open there is no material list to give.
            if (revitUiDocument == null)
            {
                return null;
            }
            var revitApp = revitUiApp.Application;
            var revitDocument = revitUiDocument.Document;

            if (RevitAction.GetAvailableMaterials.Equals(action))
            {
                // Newtonsoft.Json serializes the name sequence as a JSON array. Names are passed
                // on as GetMaterialList returns them, with no sorting or de-duplication here.
                return JsonConvert.SerializeObject(RevitWorkerElements.GetMaterialList(revitDocument).Select(x => x.Name));         
            }

            return null;
        }

        #region Private Methods

        private void AddElement()
        {
        }

        private void DisplayErrorMessage(string message)
        {
            // No detail text is passed, only the title and the message.
            AppBase.ShowTaskMessage("Unable to add element", message, "");
        }
        #endregion
    }

    /// <summary>
    /// Manual mode lets Revit code open its own transactions, as every create method below does.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();

        #region Public Methods

        /// <summary>
        /// Only fills the static variables from the command data. The document is not changed.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            variables.uiapp = commandData.Application;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            return Result.Succeeded;
        }

        public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Document doc, CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                // The request goes through uiapp.ActiveUIDocument, not the uidoc argument, and
                // asks Revit to start placing instances of this type.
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
        /// Get a new walltype from duplicating an existing generic wall.
        /// </summary>
        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            // These statics are overwritten on every create call, so other readers of variables
            // see the most recent caller's handles.
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;

            var testcollection = new List<int>();

            WallType newWallType = null;


            // A type that already carries RevitFamilyTypeName is returned unchanged. A repeated
            // Paint or Save therefore reuses it, and materialReplacements has no effect on it.
            newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);

            if (newWallType != null)
            {
                return newWallType;
            }
            else
            {
                // Candidates are tried in order, and the loop stops at the first one
                // NewRevitWallType accepts. A refused candidate's duplicate has already been
                // deleted, so the name is free for the next try. If there are no candidates or all
                // are refused, null is returned, and an exception ends the loop at once.
                foreach (var wallTypeToDuplicate in RevitWorkerElements.GetBasicWallTypeToDuplicate(doc))
                {
                    if (wallTypeToDuplicate != null && NewRevitWallType(doc, revitElement, materialReplacements, wallTypeToDuplicate, out newWallType))
                    {
                        break;
                    }
                }
            }



            return newWallType;

        }

        /// <summary>
        /// Works in two steps. The first transaction duplicates the type and writes its parameters.
        /// The second sets the layer structure. Returns false, with newWallType null, when the
        /// structure is rejected. A step that throws puts the user's shared parameter file back,
        /// deletes a half-built type and passes the error on.
        /// </summary>
        private static bool NewRevitWallType(Document doc, Worker.ReadDB.Program.RevitElement revitElement,  IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {

            using (Transaction trans = new Transaction(doc, "Creating Wall"))
            {
                trans.Start();

                // Saved in a static so that each restore branch below, in this transaction or the
                // next, can read it.
                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                // The switch happens before AddParameters runs and stays in effect until one of
                // the restore lines below.
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                try
                {
                    // Duplicate creates the type under the record's name inside this transaction.
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

                    // BLANK THE WALLTYPE (JUST IN CASE)
                    RevitWorkerElements.BlankAllParameterValues(newWallType);


                    // Both calls run in the same transaction as Duplicate, so a throw from either
                    // also undoes the duplicate.
                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);
                    // After this commit the type exists in the project, so any later failure has
                    // to delete it explicitly.
                    trans.Commit();
                }
                catch
                {
                    // A step that throws gives back the user's shared parameter file before its
                    // error is passed on. Leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            // The layers are built before trans.Start, and the transaction is opened only to apply
            // them.
            using (Transaction trans = new Transaction(doc, "Adding Wall Layers"))
            {
                CompoundStructure newStructure;
                try
                {
                    // Materials are created before the layers that use them are built.
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                    newStructure = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch
                {
                    // A failure here also gives back the user's shared parameter file and deletes
                    // the half-built type before the error is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    // The first transaction is committed and trans has not started, so deleting
                    // the type needs a transaction of its own.
                    using (Transaction cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTrans.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTrans.Commit();
                    }
                    throw;
                }
                trans.Start();
                try
                {
                    // A structure that Revit refuses throws here and is handled by the catch
                    // below, not by the caller.
                    newWallType.SetCompoundStructure(newStructure);

                    // The user's file is put back before the commit, so a successful build ends
                    // with the original setting.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    trans.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e);
                    // Disposing the started, uncommitted transaction rolls back the structure
                    // change. It has to close before the cleanup transaction can start, since
                    // Revit allows one open transaction at a time.
                    trans.Dispose();
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    using (Transaction cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTrans.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTrans.Commit();
                    }

                    // Null together with false tells CreateRevitWallType to move on to the next
                    // candidate.
                    newWallType = null;
                    return false;

                }
            }
        }




        /// <summary>
        /// Get a new ceilingtype from duplicating an existing generic ceiling.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;
            variables.uidoc = variables.uiapp.ActiveUIDocument;
            variables.app = variables.uiapp.Application;
            variables.doc = variables.uidoc.Document;


            // Same reuse by name as for walls.
            CeilingType newCeilingType = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);

            if (newCeilingType != null)
            {
                return newCeilingType;
            }

            // There is only one candidate. If none exists, or its layers are refused, null is
            // returned and nothing is created.
            CeilingType ceilingTypeToDuplicate = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);

            // With no candidate, null is returned, the document is left untouched and the shared
            // parameter file is never switched.
            if (ceilingTypeToDuplicate != null)
            {
                using (Transaction trans = new Transaction(doc, "Create Ceiling"))
                {
                    trans.Start();

                    // The user's setting is saved before the switch, as for walls.
                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

                    try
                    {
                        // Duplicate creates the type under the record's name inside this
                        // transaction.
                        newCeilingType = ceilingTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;

                        // BLANK THE CEILINGTYPE (JUST IN CASE)
                        RevitWorkerElements.BlankAllParameterValues(newCeilingType);


                        // Both calls run in the same transaction as Duplicate, so a throw from
                        // either also undoes the duplicate.
                        RevitWorkerElements.AddParameters(doc, newCeilingType, revitElement);
                        RevitWorkerElements.AddParametersCeiling(doc, newCeilingType, revitElement);
                        trans.Commit();
                    }
                    catch
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }







                // As for walls, a rejected structure rolls back and the duplicated type is deleted.
                using (Transaction trans = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    CompoundStructure newStructure;
                    try
                    {
                        // Ceilings use the same material helper as walls before their own layer
                        // builder.
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
                        newStructure = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, newCeilingType);
                    }
                    catch
                    {
                        // As for walls, the user's file comes back and the half-built type is
                        // deleted before the error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        using (Transaction cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTrans.Start();
                            doc.Delete(newCeilingType.Id);
                            cleanupTrans.Commit();
                        }
                        throw;
                    }
                    // Opened only once the structure has been built without error.
                    trans.Start();
                    try
                    {
                        // A structure that Revit refuses throws here and is handled by the catch
                        // below.
                        newCeilingType.SetCompoundStructure(newStructure);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e);
                        // Rolls back the structure change so that the cleanup transaction can
                        // start.
                        trans.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                        using (Transaction cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTrans.Start();
                            doc.Delete(newCeilingType.Id);
                            cleanupTrans.Commit();
                        }
                        // Unlike walls, there is no second candidate to try, so the caller gets
                        // null.
                        return null;
                    }

                    // On success the user's file is put back before the commit.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    trans.Commit();
                }
            }

            // Either the type built above or null when there was no candidate.
            return newCeilingType;
        }
        #endregion
    }

    /// <summary>
    /// Static state shared across requests: the UI handles from the latest create call or command,
    /// and fixed paths.
    /// </summary>
    public static class variables
    {
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Application app;
        public static Document doc;

        public static string ResourcesPath
        {
            // Computed on every read, from the common application data folder plus the bundle's
            // Resources folder.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk\\ApplicationPlugins\\BIMWIZARD.bundle\\Contents\\Resources"); }
        }
        public static string ImagePath
        {
            get { return Path.Combine(ResourcesPath, "Media\\Images"); }
        }

        /// <summary>
        /// Field initializers are evaluated once, when the class is first used. They can call
        /// ResourcesPath because it is a property, not a field.
        /// </summary>
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath,  "Obvivel Material Data.R2023.dat");
        public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        /// <summary>
        /// Stays empty until a create method saves the user's shared parameter file path.
        /// </summary>
        public static string existingSharedParameterFilePath = "";

        public static string AppName = "Obvivel BIM Wizard";

        /// <summary>
        /// Same folder that RevitWorker.SetupTemporaryFolders builds, from the system temp path
        /// plus AppName.
        /// </summary>
        public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");
    }
}
