/*
 * Carries out requests from the Obvivel GUI against the active Revit project. DoWork reads the
 * request payload, converts it to a Program.RevitElement, and reads optional material replacements
 * from JSON. It then has Command create or reuse a wall or ceiling type. For Paint, a type that is
 * obtained is also handed to Revit for placement; Save only creates the type. DoGet answers the
 * material-list request with the names serialized as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2015.Worker.ReadDB;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2015;
using RevitPlugin.Adapter.R2015.Helpers;
using RevitPlugin.Adapter.R2015.Worker;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2015
{
    /// <summary>
    /// Carries out paint and save requests for wall and ceiling types, and answers material-list
    /// requests.
    /// </summary>
    public class ObvivelRevitWorker : RevitWorker
    {
        /// <summary>
        /// getDataFunc is invoked only after the project check, so with no document open the
        /// payload is never read.
        /// </summary>
        public override void DoWork(UIApplication uiApp, RevitAction action, 
                                    Func<DynamicDictionary> getDataFunc,
                                    Dictionary<string, string> additionalData)
        {
            base.DoWork(uiApp, action, getDataFunc,additionalData);
            // ActiveDocument is replaced only when a UI document is active; otherwise it keeps
            // whatever value it already had.
            if (this.RevitUIApp.ActiveUIDocument != null)
            {
                this.ActiveDocument = this.RevitUIApp.ActiveUIDocument.Document;
            }
            
            if(this.ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }
            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;
 
            // The payload's Dictionary is converted by Program.ConvertDbObjectToRevitElement,
            // whose RevitElementType chooses the wall or ceiling branch below.
            var item = getDataFunc.Invoke().Dictionary;
            var revitElement=Program.ConvertDbObjectToRevitElement(item);

            if (RevitAction.Paint.Equals(action))
            {
                var replacementMaterials = new Dictionary<string, string>();
                // With no additional data the map stays empty. When additional data is given, the
                // "materialReplacements" key must be present, because the Dictionary indexer
                // throws KeyNotFoundException for a missing key. The JSON {"a":"b"} yields one
                // entry with key a and value b.
                if (additionalData != null)
                {
                    replacementMaterials = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                        additionalData["materialReplacements"]);
                }

                // Paint creates or reuses the type. It starts placement only if a type was actually
                // obtained.
                if (Program.RevitData.RevitElementType.Wall == revitElement.RevitElementType)
                {
                    // Returns the existing type with the same name if there is one. It returns
                    // null if every base type's layers were rejected.
                    WallType newWallType = Command.CreateRevitWallType(uiapp,uidoc,doc,revitElement, replacementMaterials);
                    if (newWallType != null)
                    {
                        Command.DrawWallInProject(uiapp, uidoc, doc,newWallType);
                    }
                }
                // A plain if rather than else-if; the element type equals at most one of the two
                // values, so at most one branch runs.
                if (Program.RevitData.RevitElementType.Ceiling == revitElement.RevitElementType)
                {
                    CeilingType newCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, replacementMaterials);
                    if (newCeilingType != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, newCeilingType);
                    }
                }
            }
            else if (RevitAction.Save.Equals(action))
            {
                var replacementMaterials = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    replacementMaterials = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                        additionalData["materialReplacements"]);
                }
                if (Program.RevitData.RevitElementType.Wall == revitElement.RevitElementType)
                {
                    Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, replacementMaterials);
                }
                if (Program.RevitData.RevitElementType.Ceiling == revitElement.RevitElementType)
                {
                    Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, replacementMaterials);
                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials produces a result: a JSON array of material names, such as
        /// ["Concrete","Gypsum"]. Every other action returns null.
        /// </summary>
        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            // The base call's return value is ignored; the code reads RevitUIApp right after it.
            base.DoGet(uiApp, action);
            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // With no project open there is no material list to give.
            if (uidoc == null)
            {
                return null;
            }
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;

            if (RevitAction.GetAvailableMaterials.Equals(action))
            {
                var materials = Worker.RevitWorkerElements.GetMaterialList(doc);
                // Only names are serialized. They keep the order GetMaterialList gives, and Select
                // keeps any duplicate names.
                var materialNames = materials.Select(x => x.Name);
                return JsonConvert.SerializeObject(materialNames);
            }
            return null;
        }

        /// <summary>
        /// Shows the message with AppBase.ShowTaskMessage under a fixed title and with empty detail
        /// text.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            AppBase.ShowTaskMessage("Unable to add element", message, "");
        }
    }
}
