using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2021.Worker;
using Obvivel.Revit2021.Worker.ReadDB;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2021;
using RevitPlugin.Adapter.R2021.Worker;
using RevitPlugin.Services.Communications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvivel.Revit2021
{
    public class ObvivelRevitWorker : RevitPlugin.Adapter.R2021.Worker.RevitWorker
    {
        public override void DoWork(UIApplication uiApp, RevitAction action, Func<RevitPlugin.Adapter.R2021.Helpers.DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            // The base call must run first, because it sets RevitUIApp, which is read right after.
            base.DoWork(uiApp, action, getDataFunc, additionalData);

            // Store the active document in a variable for reference

            if (RevitUIApp.ActiveUIDocument != null)
            {
                ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
            }

            // If no project is open, the user gets a message and the request data is never read.
            if (ActiveDocument == null)
            {
                DisplayErrorMessage("You must have a project open to add an element.");
                return;
            }
            UIApplication uiapp = this.RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;

            // Paint and Save use the same converted element. It is built once, before the
            // action is examined.
            Program.RevitElement revitElement = Program.ConvertDbObjectToRevitElement(getDataFunc.Invoke().Dictionary);

            if (RevitAction.Paint.Equals(action))
            {
				Dictionary<string, string> materialReplacements = new Dictionary<string, string>();
				// When additionalData is supplied it must contain a "materialReplacements" key
				// holding a JSON object of string pairs. A missing key throws from the dictionary
				// indexer.
				if (additionalData != null)
				{
					materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
				}

                // An existing type with the same name is reused. Placement is only requested when
                // a type came back, because creation returns null if no base type could be
                // duplicated.
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    //create wall type and make instance of it for user place in model
                    WallType wt = Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, materialReplacements);
                    if (wt != null)
                    {
                        Command.DrawWallInProject(uiapp, uidoc, doc, wt);
                    }
                }

                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    //create ceiling type and make instance of it for user place in model
                    CeilingType newCeilingType = Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, materialReplacements);
                    if (newCeilingType != null)
                    {
                        Command.DrawCeilingInProject(uiapp, uidoc, doc, newCeilingType);
                    }
                }
            }

            // Same type creation as Paint, but the user is not asked to place an instance.
            if (RevitAction.Save.Equals(action))
            {
				Dictionary<string, string> materialReplacements = new Dictionary<string, string>();
				if(additionalData != null)
				{
					materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
				}

				if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Wall)
                {
                    Command.CreateRevitWallType(uiapp, uidoc, doc, revitElement, materialReplacements);
                }
                if (revitElement.RevitElementType == Program.RevitData.RevitElementType.Ceiling)
                {
                    Command.CreateRevitCeilingType(uiapp, uidoc, doc, revitElement, materialReplacements);
                }             
            }
        }

        public override string DoGet(UIApplication uiApp, RevitAction action)
        {
            base.DoGet(uiApp, action);

            UIApplication uiapp = this.RevitUIApp;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // With no project open there is no material list to give.
            if (uidoc == null)
            {
                return null;
            }
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Document doc = uidoc.Document;

            // Only GetAvailableMaterials produces data: a JSON array of material names, such as
            // ["Concrete","Gypsum Board"]. Every other action returns null.
            if (RevitAction.GetAvailableMaterials.Equals(action))
            {
                var materialList = RevitWorkerElements.GetMaterialList(doc).Select(x => x.Name);
                return JsonConvert.SerializeObject(materialList);
            }

            return null;
        }

        private void AddElement()
        {
        }

        void DisplayErrorMessage(string message)
        {
           AppBase.ShowTaskMessage("Unable to add element", message, "");
        }
    }
}
