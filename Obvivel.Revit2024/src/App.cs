/*
 * Hosts the Revit add-in: passes its button, panel, image and executable names to AppBase,
 * processes the dispatch queue with ObvivelRevitWorker on idle, and keeps CurrentMaterials in step
 * with the active document. Activating a view records its document, refreshes the materials and
 * subscribes to DocumentChanged, whose handler refreshes again when a change touches a material or
 * deletes an element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Obvivel.Revit2024.Worker;
using RevitPlugin.Services.Communications;
using RevitPlugin.Adapter.R2024;
using RevitPlugin.Adapter.R2024.Communication;
using Autodesk.Revit.DB.Events;
using Document = Autodesk.Revit.DB.Document;

namespace Obvivel.Revit2024
{
    public class App : AppBase
    {
        /// <summary>
        /// Public so other code can use the same title; every failure reported from OnIdling uses
        /// it.
        /// </summary>
        public const string UnableToAddWallsError = "Unable to add walls to Revit";

        private const string ServiceEndpoint = "RevitConnector";
        private const string ButtonName = "Obvivel";
        private const string ButtonDescription = "BIMWIZARD";
        private const string RibbonPanelName = "Obvivel";
        private const string ButtonToolTip = "Obvivel BIM Plugin, select and apply Obvivel Walls and Ceilings to your project.";
        private const string ButtonImageRelativePath = "Resources\\Media\\Images\\Obvivel-Ribbon-Button-Big.png";
        private const string ToolTipImageRelativePath = "Resources\\Media\\Images\\Obvivel-Ribbon-Tooltip.png";

        private const string AppName = "Obvivel BIM Wizard";
        private const string AppManufacturer = "Obvivel";
        private const string AppExe = "Obvivel.Gui.exe";

        private const string DevProjectName = "Obvivel.Gui";

        /// <summary>
        /// Set only in OnViewActivated; UpdateMaterials and OnDocumentChanged read it, so a view
        /// must have been activated before either runs or they dereference null.
        /// </summary>
        private Document currentDocument;

        public App()
            : base(
            ServiceEndpoint,
            typeof(App).Assembly,
            ButtonName,
            ButtonDescription,
            RibbonPanelName,
            ButtonImageRelativePath,
            ButtonToolTip,
            ToolTipImageRelativePath,
            AppName,
            AppExe,
            AppManufacturer,
            DevProjectName)
        {
        }

        protected override void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            currentDocument = e.CurrentActiveView.Document;
            // UIApplication is rebuilt from the activated document's application on every view
            // switch.
            UIApplication = new UIApplication(currentDocument.Application);

            UpdateMaterials();
            // Removing before adding keeps exactly one subscription however many views are
            // activated; without it each activation would add another handler and repeat every
            // refresh.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Queue processing needs the UIApplication that Revit passes as sender; any other
            // sender is ignored.
            if (!(sender is UIApplication app))
            {
                return;
            }

            try
            {
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(app);
            }
            catch (ArgumentException argEx)
            {
                // The specific catches must stay above the general one: ArgumentException and
                // IOException get their own advice, anything else gets the generic text, and no
                // exception escapes the idle handler.
                ShowTaskMessage(UnableToAddWallsError, "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.", WrapExceptionForUserMessage(argEx));
            }
            catch (System.IO.IOException ioEx)
            {
                ShowTaskMessage(UnableToAddWallsError, "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.", WrapExceptionForUserMessage(ioEx));
            }
            catch (Exception ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "An unknown error has occured. If the problem persists, restart Revit.", WrapExceptionForUserMessage(ex));
            }
        }

        public void UpdateMaterials()
        {
            // Uses a fresh UIApplication for currentDocument's application and the
            // GetAvailableMaterials action, the action that ObvivelRevitWorker.DoGet answers with
            // a JSON array of material names.
            CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(
                new UIApplication(currentDocument.Application), RevitAction.GetAvailableMaterials);
        }

        /// <summary>
        /// Refreshes materials at most once per change event, as soon as the first changed id
        /// resolves to a Material or is a deleted id, which no longer resolves to its element.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            ICollection<Autodesk.Revit.DB.ElementId> modifiedElementIds = e.GetModifiedElementIds();
            ICollection<Autodesk.Revit.DB.ElementId> addedElementIds = e.GetAddedElementIds();
            ICollection<Autodesk.Revit.DB.ElementId> deletedElementIds = e.GetDeletedElementIds();

            // Union drops duplicates and ToList runs the lazy query once: added {5}, deleted {7},
            // modified {5, 9} give [5, 7, 9].
            ICollection<Autodesk.Revit.DB.ElementId> union = addedElementIds.Union(deletedElementIds).Union(modifiedElementIds).ToList();

            foreach (Autodesk.Revit.DB.ElementId elementId in union)
            {
                // GetElement runs for each id until a hit, so a large change with no material and
                // no deletion looks up every id and refreshes nothing.
                if (currentDocument.GetElement(elementId) is Autodesk.Revit.DB.Material || deletedElementIds.Contains(elementId))
                {
                    UpdateMaterials();
                    return;
                }
            }
        }
    }
}
