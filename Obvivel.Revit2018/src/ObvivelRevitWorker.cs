/*
 * Carries out wizard requests inside Revit. A Paint or Save request turns the supplied element
 * data into a wall or ceiling type in the open project, and Paint then starts placement of that
 * type for the user. The type is built by Command, which either finds an existing type of the same
 * name or duplicates a base type and adds layers and parameters. Queries go through DoGet, which
 * lists the project's material names.
 */
using Autodesk.Revit.UI;
using Obvivel.Revit2018.Worker.ReadDB;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2018;
using RevitPlugin.Adapter.R2018.Helpers;
using RevitPlugin.Adapter.R2018.Worker;
using RevitPlugin.Services.Communications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvivel.Revit2018
{
    public class ObvivelRevitWorker : RevitWorker
    {
        public override void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            // RevitUIApp is read straight after this call and is never set in this class.
            base.DoWork(uiApp, action, getDataFunc, additionalData);

            // ActiveDocument is replaced only when a UI document is active; otherwise the value
            // from an earlier call stays.
            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }

            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }

            UIApplication uiapp = RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Autodesk.Revit.DB.Document doc = uidoc.Document;

            // getDataFunc is called once here, before the action is checked, so it runs for every
            // request that passes the project check.
            var revitElement = Program.ConvertDbObjectToRevitElement(getDataFunc().Dictionary);

            // Paint builds the type and then starts placement.
            // Save below only builds the type.
            if (RevitAction.Paint.Equals(action))
            {
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    // additionalData must then hold a materialReplacements entry with a JSON
                    // object of string pairs, such as {"Old":"New"}; without that key the indexer
                    // throws KeyNotFoundException. With no additionalData the map stays empty.
                    replacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                // Wall and Ceiling are tested separately; any other element type makes no change.
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    var newWallType = Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, replacements);
                    // Null when no base wall type took the layers, in which case nothing is
                    // placed.
                    if (newWallType != null)
                    {
                        Command.DrawWallInProject(uiapp, uidoc, doc, newWallType);
                    }
                }

                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    var newCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, replacements);
                    if (newCeilingType != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, newCeilingType);
                    }
                }
            }
            else if (RevitAction.Save.Equals(action))
            {
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                if (additionalData != null)
                {
                    replacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    // The returned type is not used; Save leaves it in the project without
                    // starting placement.
                    Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, replacements);

                }
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, replacements);

                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials produces data. It returns a JSON array of material names, such as
        /// ["A","B"]. Every other action returns null, as does any action without an active UI
        /// document, whose Document is read directly.
        /// </summary>
        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            base.DoGet(uiApp, action);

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
                var materialList = Worker.RevitWorkerElements.GetMaterialList(doc);
                return JsonConvert.SerializeObject(materialList.Select(x => x.Name));
            }

            return null; 
        }

        private void AddElement()
        {
        }

        private void DisplayErrorMessage(string message)
        {
            // The detail text is empty, so only the title and message show.
            AppBase.ShowTaskMessage("Unable to add element", message, "");
        }
    }
}
