/*
 * Connects the plugin to Revit's events and hands the ribbon, tooltip and application settings to
 * AppBase with the RevitConnector endpoint. Each view activation records that view's document,
 * rebuilds UIApplication, refreshes CurrentMaterials and hooks DocumentChanged. That handler
 * refreshes the list again when a material changes or anything is deleted. Each idle call drains
 * DispatchQueue through ObvivelRevitWorker and turns failures into task dialogs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Obvivel.Revit2021.Worker;
using Obvivel.Revit2021.Worker.ReadDB;
using Obvivel.Revit2021.Worker.ReadRevitFamily;
using RevitPlugin.Adapter.R2021;
using RevitPlugin.Services.Communications;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RevitPlugin.Adapter.R2021.Communication;

namespace Obvivel.Revit2021
{
    public class App : AppBase
    {
        /// <summary>
        /// Title of every error dialog shown from OnIdling.
        /// </summary>
        public const string UnableToAddWallsError = "Unable to add walls to Revit";

        private const string ServiceEndpoint = "RevitConnector";
        private const string ButtonName = "Obvivel";
        private const string ButtonDescription = "BIMWIZARD";
        private const string RibbonPanelName = "Obvivel";
        private const string ButtonToolTip = "Obvivel BIM Plugin, select and apply Obvivel Walls and Ceilings to your project.";
        private const string ButtonImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Button-Big.png";
        private const string ToolTipImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Tooltip.png";
        private const string AppName = @"Obvivel BIM Wizard";
        private const string AppManufacturer = @"Obvivel";
        private const string AppExe = @"Obvivel.Gui.exe";
        private const string DevProjectName = @"Obvivel.Gui";

        /// <summary>
        /// Follows the most recently activated view, so after switching between open projects it
        /// holds the newly active view's document.
        /// </summary>
        private Document currentDocument;

        public App() : base(ServiceEndpoint, typeof(App).Assembly, RibbonPanelName, ButtonName, ButtonDescription, ButtonImageRelativePath, ButtonToolTip, ToolTipImageRelativePath, AppName, AppExe, AppManufacturer, DevProjectName)
        {

        }
        
        protected override void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            this.currentDocument = e.CurrentActiveView.Document;
            UIApplication = new UIApplication(currentDocument.Application);
            UpdateMaterials();

            // Removing before adding keeps exactly one subscription, since this runs on every view
            // activation and removing a handler that is not attached does nothing.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Idling is raised with the UIApplication as sender; any other sender is ignored and
            // the queue is left untouched.
            if (!(sender is UIApplication uiApp))
            {
                return;
            }

            try
            {
                // ArgumentException is reported as an outdated Master Wall Database, IOException
                // as wrong permissions, and anything else as unknown. The general catch must stay
                // last, or it would take the other two.
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(uiApp);
            }
            catch(ArgumentException ae)
            {
                AppBase.ShowTaskMessage(UnableToAddWallsError, "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.", AppBase.WrapExceptionForUserMessage(ae));
            }
            catch (IOException ie)
            {
                AppBase.ShowTaskMessage(UnableToAddWallsError, "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.", AppBase.WrapExceptionForUserMessage(ie));
            }
            catch(Exception ex)
            {
                AppBase.ShowTaskMessage(UnableToAddWallsError, "An unknown error has occured. If the problem persists, restart Revit.", AppBase.WrapExceptionForUserMessage(ex));
            }
        }

        public void UpdateMaterials()
        {
            // Runs the GetAvailableMaterials action at once rather than through the idle queue, on
            // a fresh UIApplication over the recorded document's application.
            CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UIApplication(currentDocument.Application), RevitAction.GetAvailableMaterials);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Union removes duplicate ids, so an element that is both added and modified is
            // checked once. A deleted id no longer resolves to its element, so any deletion counts.
            var allIds = e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds());
            foreach (var id in allIds)
            {
                if (currentDocument.GetElement(id) is Material || e.GetDeletedElementIds().Contains(id))
                {
                    // One refresh covers the whole change set, so the loop stops at the first hit;
                    // three added walls and one edited material give a single refresh.
                    UpdateMaterials();
                    return;
                }
            }
        }
    }
}
