/*
 * Carries out the requests that the dispatch queue hands over for the active project. DoWork turns
 * the request data into a RevitElement and, for a Paint or Save action, has Command build a wall
 * or ceiling type from it. Paint then posts a placement request for that type, while Save only
 * creates it. DoGet answers material queries with the names of the project's materials. Every
 * request needs an open project and ends early without one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2022.Worker.ReadDB;
using Obvivel.Revit2022.Worker;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2022;
using RevitPlugin.Adapter.R2022.Worker;
using RevitPlugin.Services.Communications;
using System.Collections.Generic;
using System.Linq;
using RevitPlugin.Adapter.R2022.Helpers;

namespace Obvivel.Revit2022
{
    public class ObvivelRevitWorker : RevitPlugin.Adapter.R2022.Worker.RevitWorker
    {
        #region Public Methods
        public override void DoWork(UIApplication uiApp, RevitAction action, System.Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            // The base call runs first; RevitUIApp and ActiveDocument are read only after it.
            base.DoWork(uiApp, action, getDataFunc, additionalData);
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }
            // With no document the request stops after a task dialog and nothing is created.
            if (ActiveDocument == null)
            {
                DisplayErrorMessage(@"You must have a project open to add an element.");
                return;
            }


            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;


            var dynamicDict = getDataFunc();
            // The dictionary from getDataFunc is converted once and used for both the type check
            // and the build.
            var revitElement = Program.ConvertDbObjectToRevitElement(dynamicDict.Dictionary);
            // Paint creates the type, or reuses one with the same name, and then asks the
            // user to place it. Save only creates it.
            if (RevitAction.Paint.Equals(action))
            {
                var materialReplacements = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    // When additionalData is given it must hold the key materialReplacements, or
                    // the dictionary indexer throws. Its value is parsed as a JSON object of
                    // string pairs, for example {"A":"B"} gives one entry A to B.
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                // Both checks run, but an element has one type, so at most one branch builds.
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    WallType newWallType = Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, materialReplacements);
                    // Null here means no base wall type could be duplicated with layers, and
                    // nothing is placed.
                    if (newWallType != null)
                    {
                        Command.DrawWallInProject(uiapp, uidoc, doc, newWallType);
                    } 
                }
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    CeilingType newCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, materialReplacements);
                    if (newCeilingType != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, newCeilingType);
                    }
                    
                }
            }
            else if (RevitAction.Save.Equals(action))
            {
                var materialReplacements = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    // Save leaves the new or existing type in the document without asking the user
                    // to place it.
                    WallType newWallType = Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, materialReplacements);
                }
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    CeilingType newCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, materialReplacements);
                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials produces a value, a JSON array of material names. Every other action
        /// returns null.
        /// </summary>
        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            base.DoGet(uiApp, action);
            // RevitUIApp is used rather than the uiApp argument, in line with DoWork.
            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // With no project open there is no material list to give.
            if (uidoc == null)
            {
                return null;
            }
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Autodesk.Revit.DB.Document doc = uidoc.Document;

            if (RevitAction.GetAvailableMaterials.Equals(action))
            {
                // Each material becomes its name only; for example two materials named Concrete
                // and Gypsum give ["Concrete","Gypsum"].
                return JsonConvert.SerializeObject(RevitWorkerElements.GetMaterialList(doc).Select(x => x.Name));
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Private Methods
        private void AddElement()
        {
        }

        private void DisplayErrorMessage(string message)
        {
            // Shown as a task dialog with an empty third argument.
            AppBase.ShowTaskMessage(@"Unable to add element", message, "");
        }
        #endregion
    }
}
