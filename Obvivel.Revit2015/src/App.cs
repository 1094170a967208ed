/*
 * Connects Revit to the Obvivel GUI through AppBase, passing it the service endpoint, ribbon
 * button settings and GUI executable names. When a view is activated, it records that view's
 * document, refreshes CurrentMaterials and subscribes to document changes. Changes that add,
 * modify or delete materials refresh the list again. On each idle tick it drains queued requests
 * through ObvivelRevitWorker and shows any exception as a task message instead of letting it
 * escape.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RevitPlugin.Adapter.R2015;
using RevitPlugin.Adapter.R2015.Communication;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2015
{
    public class App : AppBase
    {
        /// <summary>
        /// Public, and used as the title of all three idle-time error messages below.
        /// </summary>
        public const string UnableToAddWallsError = "Unable to add walls to Revit";

        private const string ServiceEndpoint = "RevitConnector";
        private const string ButtonName = "Obvivel";
        private const string ButtonDescription = "BIMWIZARD";
        private const string RibbonPanelName = "Obvivel";
        private const string ButtonToolTip = "Obvivel BIM Plugin, select and apply Obvivel Walls and Ceilings to your project.";
        private const string ButtonImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Button-Big.png";
        private const string ToolTipImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Tooltip.png";

        private const string AppName = "Obvivel BIM Wizard";
        private const string AppManufacturer = "Obvivel";
        private const string AppExe = "Obvivel.Gui.exe";
        private const string DevProjectName = "Obvivel.Gui";

        /// <summary>
        /// Set only by OnViewActivated. UpdateMaterials and OnDocumentChanged dereference it, so
        /// they depend on a view having been activated first.
        /// </summary>
        private Document currentDocument;

        /// <summary>
        /// All settings are the constants above, passed by position, so their order must match the
        /// base constructor's parameter order.
        /// </summary>
        public App()
            : base(
                ServiceEndpoint,
                typeof(App).Assembly,
                RibbonPanelName,
                ButtonName,
                ButtonDescription,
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
            this.currentDocument = e.CurrentActiveView.Document;
            this.UIApplication = new UIApplication(this.currentDocument.Application);
            this.UpdateMaterials();

            // Removing before adding keeps exactly one subscription, however many times a view is
            // activated. Removing a handler that was never added does nothing.
            this.UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            this.UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // If the sender is not a UIApplication, nothing is processed on this tick.
            var uiApp = sender as UIApplication;

            if (uiApp == null)
                return;
            // The specific catches come before the general Exception catch. Each uses the same
            // title with a different hint, and none rethrows, so a failed request is reported and
            // the next idle tick carries on.
            try
            {
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(uiApp);
            }
            catch (ArgumentException ex)
            {
                ShowTaskMessage(UnableToAddWallsError,
                    "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.",
                    WrapExceptionForUserMessage(ex));
            }
            catch (System.IO.IOException ex)
            {
                ShowTaskMessage(UnableToAddWallsError,
                        "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.",
                        WrapExceptionForUserMessage(ex)
                    );
            }
            catch (Exception ex)
            {
                ShowTaskMessage(UnableToAddWallsError,
                        "An unknown error has occured. If the problem persists, restart Revit.",
                        WrapExceptionForUserMessage(ex)
                    );
            }
        }

        public void UpdateMaterials()
        {
            // The result is stored in CurrentMaterials. ObvivelRevitWorker.DoGet answers this
            // action with a JSON array of material names, or null when no project is open.
            CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UIApplication(this.currentDocument.Application), RevitAction.GetAvailableMaterials);
        }


        /// <summary>
        /// Subscribed in OnViewActivated, and it runs for every change to the document.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Looks at added, deleted and modified ids together. The first Material found triggers
            // a single refresh, and the return stops any further refreshes for this event. A
            // deleted id no longer resolves to its element, so any deletion counts.
            foreach (var elementId in e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds()))
            {
                if (this.currentDocument.GetElement(elementId) is Material || e.GetDeletedElementIds().Contains(elementId))
                {
                    this.UpdateMaterials();
                    return;
                }
            }
        }
    }
}
