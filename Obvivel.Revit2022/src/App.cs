/*
 * Connects the plugin to Revit events and keeps a list of the open project's materials current.
 * Each view activation records that view's document, refreshes the materials and subscribes to
 * document changes. A change that touches a material refreshes the list again. On idle, queued
 * requests are run through ObvivelRevitWorker, and each failure is shown to the user as a task
 * dialog.
 */
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Obvivel.Revit2022.Worker.ReadDB;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2022;
using RevitPlugin.Adapter.R2022.Communication;
using RevitPlugin.Adapter.R2022.Worker;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2022
{
    public class App : AppBase
    {
        #region Class Data Members
        /// <summary>
        /// Title of every error dialog that OnIdling shows.
        /// </summary>
        public const string UnableToAddWallsError = @"Unable to add walls to Revit";
        const string ServiceEndpoint = @"RevitConnector";
        const string ButtonName = @"Obvivel";
        const string ButtonDescription = @"BIMWIZARD";
        const string RibbonPanelName = @"Obvivel";
        const string ButtonToolTip = @"Obvivel BIM Plugin, select and apply Obvivel Walls and Ceilings to your project.";
        const string ButtonImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Button-Big.png";
        const string ToolTipImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Tooltip.png";
        const string AppName = @"Obvivel BIM Wizard";
        const string AppManufacturer = @"Obvivel";
        const string AppExe = @"Obvivel.Gui.exe";
        const string DevProjectName = @"Obvivel.Gui";
        /// <summary>
        /// The document of the most recently activated view; OnDocumentChanged and UpdateMaterials
        /// read it, so both need a view activation to have happened first.
        /// </summary>
        private Document currentDocument = null;
        #endregion


        #region Constructors
        public App() : base(ServiceEndpoint, typeof(App).Assembly,
          ButtonName, ButtonDescription, RibbonPanelName, ButtonImageRelativePath, ButtonToolTip, ToolTipImageRelativePath, AppName, AppExe, AppManufacturer, DevProjectName)
        {
        }
        #endregion


        #region Event Handlers
        protected override void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            this.currentDocument = e.CurrentActiveView.Document;
            UIApplication = new UIApplication(currentDocument.Application);
            this.UpdateMaterials();
            // The handler is removed before it is added, so it stays subscribed once however many
            // views are activated.
            UIApplication.Application.DocumentChanged -= this.OnDocumentChanged;
            UIApplication.Application.DocumentChanged += this.OnDocumentChanged;
        }
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Added, deleted and modified ids are checked together. The material list is rebuilt
            // at most once per change event, on the first id that resolves to a Material or was
            // deleted.
            foreach (ElementId id in e.GetAddedElementIds().Union(e.GetDeletedElementIds().Union(e.GetModifiedElementIds())))
            {
                // Deleted ids no longer resolve to an element, so any deletion counts, which lets
                // removing a material trigger a refresh here.
                Material checkMaterial = this.currentDocument.GetElement(id) as Material;
                if(checkMaterial != null || e.GetDeletedElementIds().Contains(id))
                {
                    this.UpdateMaterials();
                    break;
                }
            }
        }
        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Queued work needs the UIApplication that raised the event; any other sender is
            // ignored.
            if (!(sender is UIApplication uiApplication))
            {
                return;
            }

            try
            {
                // The catch clauses run from most specific to most general, so each of argument
                // and IO errors gets its own advice and every other exception gets the generic
                // one.
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(uiApplication);
            }
            catch (System.ArgumentException ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database."
                    , WrapExceptionForUserMessage(ex));
            }
            catch (System.IO.IOException ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard."
                    , WrapExceptionForUserMessage(ex));
            }
            catch (System.Exception ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "An unknown error has occured. If the problem persists, restart Revit."
                    , WrapExceptionForUserMessage(ex));
            }
        }
        /// <summary>
        /// Runs the GetAvailableMaterials request at once rather than queuing it, and stores the
        /// worker's reply (a JSON array of material names) in CurrentMaterials.
        /// </summary>
        public void UpdateMaterials()
        {
            var uiApp = new UIApplication(currentDocument.Application);
            CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(uiApp, RevitAction.GetAvailableMaterials);
        }
        #endregion
    }
}
