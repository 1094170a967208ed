/*
 * Handles actions addressed to this worker by turning request data into Revit wall and ceiling
 * types. DoWork converts the request into a RevitElement, reads optional material replacements and
 * calls Command to find or build the matching type. For Paint it then posts a placement request.
 * DoGet answers read-only queries about the open project, and conditions that stop work are shown
 * to the user as task dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Newtonsoft.Json;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitPlugin.Adapter.R2017;
using RevitPlugin.Adapter.R2017.Helpers;
using RevitPlugin.Adapter.R2017.Worker;

using Obvivel.Revit2017.Worker.ReadDB;

using RevitPlugin.Services.Communications;
using UI = Autodesk.Revit.UI;

namespace Obvivel.Revit2017
{
    /// <summary>
    /// Handles the actions sent by the companion app. Paint builds the type and then asks the user
    /// to place it, while Save only builds the type.
    /// </summary>
    public class ObvivelRevitWorker : RevitWorker
    {
        public override void DoWork(UI.UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            // RevitUIApp, used below instead of the uiApp argument, is a base class member, and
            // the base call runs before anything here reads it.
            base.DoWork(uiApp, action, getDataFunc, additionalData);

            // With no active UI document, ActiveDocument keeps the value it already had and is not
            // cleared.
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }

            // A missing document stops the action before the request data is read.
            if (ActiveDocument == null)
            {
               DisplayErrorMessage("You must have a project open to add an element.");
               return;
            }

            UIApplication uiapp = RevitUIApp;    // 原先的revit参数
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            Document doc = uidoc.Document;

            // getDataFunc is invoked once here. The resulting RevitElement carries the type name
            // and element kind used by both branches below.
            Worker.ReadDB.Program.RevitElement newRevitElement = Worker.ReadDB.Program.ConvertDbObjectToRevitElement(getDataFunc().Dictionary);

            if (action.Equals(RevitAction.Paint))
            {
                Dictionary<string, string> materialReplacements = new Dictionary<string, string>();
                // additionalData is optional, but when present it must hold a materialReplacements
                // entry: a JSON object of string pairs such as {"Old":"New"}. If that key is
                // missing, the dictionary indexer throws KeyNotFoundException.
                if (additionalData != null) materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);

                // Wall
                if (newRevitElement.RevitElementType == Worker.ReadDB.Program.RevitData.RevitElementType.Wall)
                {
                    // Returns an existing type with the same name untouched, otherwise a new one.
                    // Null means no base wall type could be turned into it, and then nothing is
                    // placed.
                    WallType wallTypeMade = Command.CreateRevitWallType(uiapp, uidoc, doc, newRevitElement, materialReplacements);        // key objects.
                    if (wallTypeMade != null)
                    {
                        // Placement is only requested here; the user then places the wall in
                        // Revit.
                        Command.DrawWallInProject(uiapp, uidoc, doc, wallTypeMade);
                    }
                }

                // Ceiling
                if (newRevitElement.RevitElementType == Worker.ReadDB.Program.RevitData.RevitElementType.Ceiling)
                {
                    // Wall and Ceiling are checked independently, so an element of any other kind
                    // makes Paint do nothing.
                    CeilingType ceilingTypeMade = Command.CreateRevitCeilingType(uiapp, uidoc, doc, newRevitElement, materialReplacements);        // key objects.
                    if (ceilingTypeMade != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, ceilingTypeMade);
                    }
                }
            }

            // Save stops once the type exists, and nothing is placed.
            if (action.Equals(RevitAction.Save))
            {
                Dictionary<string, string> materialReplacements = new Dictionary<string, string>();
                // Same rule as in Paint: when additionalData is present, it needs the
                // materialReplacements key.
                if (additionalData != null) materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);

                // Wall
                if (newRevitElement.RevitElementType == Worker.ReadDB.Program.RevitData.RevitElementType.Wall)
                {
                    Command.CreateRevitWallType(uiapp, uidoc, doc, newRevitElement, materialReplacements);        // key objects.
                }

                // Ceiling
                if (newRevitElement.RevitElementType == Worker.ReadDB.Program.RevitData.RevitElementType.Ceiling)
                {
                    Command.CreateRevitCeilingType(uiapp, uidoc, doc, newRevitElement, materialReplacements);        // key objects.
                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials returns data: a JSON array of material names, for example
        /// ["Concrete","Glass"]. Every other action returns null, as does any action without an
        /// active UI document.
        /// </summary>
        public override string DoGet(UI.UIApplication uiApp, RevitAction action)
        {
            base.DoGet(uiApp, action);

            UIApplication uiapp = RevitUIApp;    // 原先的revit参数
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // With no project open there is no material list to give.
            if (uidoc == null)
            {
                return null;
            }
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            Document doc = uidoc.Document;

            // get material list
            if (action.Equals(RevitAction.GetAvailableMaterials))
            {
                // Names are projected one per material from GetMaterialList, so Select keeps any
                // repeated name in the array.
                return JsonConvert.SerializeObject(Worker.RevitWorkerElements.GetMaterialList(doc).Select(x => x.Name));
            }

            return null;
        }

        private void AddElement()
        {

        }

        private void DisplayErrorMessage(string message)
        {
            // Shown as a task message with a fixed title and an empty third argument.
            RevitPlugin.Adapter.R2017.AppBase.ShowTaskMessage("Unable to add element", message, "");
        }
    }
}
