/*
 * Registers a Revit external application that passes its ribbon, endpoint and companion-app
 * constants to AppBase, then keeps a cached list of project material names current. Each view
 * activation records that view's document, rebuilds UIApplication, refreshes the material list and
 * re-attaches the DocumentChanged handler. That handler refreshes the list again when a change
 * adds, edits or deletes a material. Revit's Idling event drains the dispatch queue through
 * ObvivelRevitWorker, and every failure is turned into a user message instead of leaving the
 * handler. currentDocument is the shared state, and it must be set by a view activation before the
 * material methods run.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RevitPlugin.Adapter.R2023;
using RevitPlugin.Adapter.R2023.Communication;
using RevitPlugin.Adapter.R2023.Helpers;
using RevitPlugin.Adapter.R2023.Worker;
using RevitPlugin.Services.Communications;
using Material = Autodesk.Revit.DB.Material;
using DispatchQueue = RevitPlugin.Adapter.R2023.Communication.DispatchQueue;

namespace Obvivel.Revit2023
{
    public class App : AppBase
    {
        /// <summary>
        /// Title used by each of the three error dialogs raised in OnIdling.
        /// </summary>
        public const string UnableToAddWallsError = "Unable to add walls to Revit"; 
        private const string ServiceEndpoint = "RevitConnector";
        private const string ButtonName = "Obvivel";
        private const string ButtonDescription = "BIMWIZARD";
        private const string RibbonPanelName = "Obvivel";
        private const string ButtonToolTip = "Obvivel BIM Plugin," +
                                              " select and apply Obvivel Walls and Ceilings to your project.";
        private const string ButtonImageRelativePath = "Resources\\Media\\Images\\Obvivel-Ribbon-Button-Big.png";
        private const string ToolTipImageRelativePath = "Resources\\Media\\Images\\Obvivel-Ribbon-Tooltip.png";
        private const string AppName = "Obvivel BIM Wizard";
        private const string AppManufacturer = "Obvivel";
        private const string AppExe = "Obvivel.Gui.exe";
        private const string DevProjectName = "Obvivel.Gui";


        /// <summary>
        /// Set only in OnViewActivated. UpdateMaterials and OnDocumentChanged both read it, so they
        /// depend on a view having been activated first.
        /// </summary>
        private Document currentDocument;

        /// <summary>
        /// The arguments are positional, so their order must match the base constructor's parameter
        /// order.
        /// </summary>
        public App() : base(ServiceEndpoint,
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
            
            // Switching to a view in another open project moves currentDocument to that project.
            currentDocument = e.CurrentActiveView.Document;
            UIApplication = new UIApplication(currentDocument.Application);
            UpdateMaterials();

            // This runs on every view activation. Removing the handler before adding it keeps a
            // single subscription, so one change event triggers one refresh rather than one per
            // activation so far.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Any sender that is not a UIApplication is ignored, and the queue is not touched.
            var uiApp = sender as UIApplication;

            if (uiApp == null)
            {
                return;
            }
               

            try
            {
                // Queued requests are run by ObvivelRevitWorker inside Revit's Idling callback,
                // where the Revit API may be used.
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(uiApp);
            }

            catch (ArgumentException ex)
            {
                // The catch blocks go from most specific to least. An ArgumentException is
                // reported as an out-of-date wall database.
                ShowTaskMessage(UnableToAddWallsError,
                    "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.",
                    WrapExceptionForUserMessage(ex)
                );
            }

            catch (IOException ex)
            {
                // An IOException is reported as a permissions problem.
                ShowTaskMessage(UnableToAddWallsError,
                    "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.",
                    WrapExceptionForUserMessage(ex)
                    );
            }

            catch (Exception ex)
            {
                // Every other exception lands here, so nothing thrown by the queue escapes the
                // Idling handler.
                ShowTaskMessage(UnableToAddWallsError,
                    "An unknown error has occured. If the problem persists, restart Revit.",
                WrapExceptionForUserMessage(ex)
               );
            }

        }

        /// <summary>
        /// Reads currentDocument, so it must follow OnViewActivated. The JSON string returned by
        /// the worker replaces AppBase.CurrentMaterials.
        /// </summary>
        public void UpdateMaterials()
        {
            // The worker answers GetAvailableMaterials by serializing the names of the project's
            // materials.
            AppBase.CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UIApplication(currentDocument.Application), RevitAction.GetAvailableMaterials);
            
        }

        /// <summary>
        /// Refreshes at most once per change event. The loop returns at the first id that resolves
        /// to a Material or was deleted, since a deleted id no longer resolves to its element. Union
        /// also drops ids that appear in more than one of the added, deleted or modified sets.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Example: added {5}, modified {7} and deleted {9}, where 5 and 7 are not materials. 5
            // and 7 fail the test, 9 passes because it is in the deleted set, and the list is
            // refreshed once.
            foreach (ElementId id in e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds()))
            {
                // For a deleted id, GetElement finds no element, so the cast below yields null and
                // only the deleted-set check can match.
                Element element = currentDocument.GetElement(id);
                Material material = element as Material;

                if(material != null || e.GetDeletedElementIds().Contains(id))
                {
                    UpdateMaterials();
                    return;
                }
            }
        }
    }
}
