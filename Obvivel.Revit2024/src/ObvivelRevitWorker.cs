/*
 * Carries out dispatched Revit actions for Obvivel elements. DoWork turns the request data into a
 * RevitElement, then for Paint builds or reuses a wall or ceiling type through Command and posts a
 * placement request, and for Save only builds or reuses the type. DoGet answers the material-name
 * query that App uses to fill CurrentMaterials. Both read the base worker's RevitUIApp and need an
 * open project.
 */
using Autodesk.Revit.UI;
using RevitPlugin.Adapter.R2024;
using RevitPlugin.Adapter.R2024.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvivel.Revit2024.Worker;
using Obvivel.Revit2024.Worker.ReadDB;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2024.Worker;
using RevitPlugin.Services.Communications;
using RevitElement = Obvivel.Revit2024.Worker.ReadDB.Program.RevitElement;
using RevitElementType = Obvivel.Revit2024.Worker.ReadDB.Program.RevitData.RevitElementType;

namespace Obvivel.Revit2024
{
    using Autodesk.Revit.DB;

    public class ObvivelRevitWorker : RevitPlugin.Adapter.R2024.Worker.RevitWorker
    {
        public override void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            // The base call runs first; RevitUIApp is read only after it.
            base.DoWork(uiApp, action, getDataFunc, additionalData);

            // With no active UI document ActiveDocument keeps whatever value it already had, so
            // the null check below stops the work only when it holds no document.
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
            Document doc = uidoc.Document;

            // The data function is invoked once here; the resulting element's RevitElementType
            // picks the branch and its RevitFamilyTypeName names the type that Command looks up or
            // creates.
            RevitElement element = Program.ConvertDbObjectToRevitElement(getDataFunc.Invoke().Dictionary);

            if (RevitAction.Paint.Equals(action))
            {
                //materialReplacements maps Obvivel-named Materials to the project materials
                var materialReplacements = new Dictionary<string, string>();
                // Without additional data the map stays empty; with it, the entry under
                // "materialReplacements" must exist and hold a JSON object such as {"Obvivel
                // Plaster":"Project Plaster"}, or the indexer or JsonConvert throws.
                if (additionalData != null) {
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }
                
                // Wall and ceiling are separate checks; an element has one type, so at most one
                // builder runs, and any other type does nothing.
                if (RevitElementType.Wall == element.RevitElementType)
                {
                    WallType newRevitWallType = Command.CreateRevitWallType(uiapp, uidoc, doc, element, materialReplacements);
                    // A null type means no type could be built, so nothing is placed.
                    if (newRevitWallType != null)
                    {
                        Command.DrawWallInProject(uiapp, uidoc, doc, newRevitWallType);
                    }
                }

                if (element.RevitElementType == RevitElementType.Ceiling)
                {
                    CeilingType newRevitCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, element, materialReplacements);
                    if (newRevitCeilingType != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, newRevitCeilingType);
                    }
                }
            }
            else if (RevitAction.Save.Equals(action))
            {
                // Save parses the replacements the same way and builds or reuses the type, but
                // posts no placement request, leaving the type in the project.
                var materialReplacements = new Dictionary<string, string>();
                if (additionalData != null) {
                    materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
                }

                if (RevitElementType.Wall == element.RevitElementType)
                {
                    // The result is discarded; an existing type with the same name is returned
                    // unchanged, so saving twice creates nothing new.
                    _ = Command.CreateRevitWallType(uiapp, uidoc, doc, element, materialReplacements);
                }

                if (element.RevitElementType == RevitElementType.Ceiling)
                {
                    _ = Command.CreateRevitCeilingType(uiapp, uidoc, doc, element, materialReplacements);
                }
            }
        }

        /// <summary>
        /// Only GetAvailableMaterials yields data: a JSON array of the project's material names, e.g.
        /// ["Concrete","Glass"]. Every other action returns null, as does any action without an
        /// active UI document.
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
            Document doc = uidoc.Document;

            if (RevitAction.GetAvailableMaterials.Equals(action))
            {
                // Select is lazy; SerializeObject enumerates it, writing one string per material
                // in GetMaterialList's order.
                return JsonConvert.SerializeObject(RevitWorkerElements.GetMaterialList(doc).Select(x => x.Name));
            }

            return null;
        }

        private void AddElement()
        {
        }

        /// <summary>
        /// Reports through AppBase's task message with a fixed title and no detail text.
        /// </summary>
        private void DisplayErrorMessage(string message)
        {
            AppBase.ShowTaskMessage("Unable to add element", message, string.Empty);
        }
    }
}
