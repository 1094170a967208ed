/*
 * Hooks the plugin into Revit's view, idle and document-change events through the AppBase base
 * class. Activating a view records its document, rebuilds the UI application wrapper, refreshes
 * CurrentMaterials and subscribes to that application's DocumentChanged event. A change that
 * touches a Material, or any deletion, refreshes the list again. Each Idling event drains
 * DispatchQueue with ObvivelRevitWorker and turns any exception into a task message with advice
 * for the user.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

using RevitPlugin.Adapter.R2017;
using RevitPlugin.Adapter.R2017.Communication;
using RevitPlugin.Adapter.R2017.Helpers;
using RevitPlugin.Adapter.R2017.Worker;

using UI = Autodesk.Revit.UI;

using Obvivel.Revit2017.Worker;
using Obvivel.Revit2017.Worker.ReadDB;
using RevitPlugin.Services.Communications;

namespace Obvivel.Revit2017
{
    public class App : AppBase
    {
        /// <summary>
        /// Title shared by every error message shown from OnIdling, whatever the exception type.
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
        /// Set only by OnViewActivated, and both UpdateMaterials and OnDocumentChanged dereference
        /// it, so both depend on a view having been activated first.
        /// </summary>
        private Document currentDocument;

        public App() 
            : base(ServiceEndpoint, 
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
            UIApplication = new UI.UIApplication(currentDocument.Application);
            UpdateMaterials();
            // Removing the handler before adding it keeps a single subscription when views are
            // activated repeatedly, so one change does not refresh the list several times.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Only a UIApplication sender is processed; any other sender makes this idle tick do
            // nothing.
            var app = sender as UI.UIApplication;
            if (app == null)
            {
                return;
            }

            try
            {
                DispatchQueue.ProcessQueue<ObvivelRevitWorker>(app);
            }
            catch (ArgumentException ex)
            {
                // The specific catch clauses must stay ahead of the general one: ArgumentException
                // is reported as out-of-date wall data and IOException as a permissions problem.
                ShowTaskMessage(UnableToAddWallsError, "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.", WrapExceptionForUserMessage(ex));
            }
            catch (System.IO.IOException ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.", WrapExceptionForUserMessage(ex));
            }
            catch (Exception ex)
            {
                ShowTaskMessage(UnableToAddWallsError, "An unknown error has occured. If the problem persists, restart Revit.", WrapExceptionForUserMessage(ex));
            }
        }

        public void UpdateMaterials()
        {
            // Queries the worker synchronously through a fresh UIApplication built from the
            // current document's application, and stores the answer in CurrentMaterials, replacing
            // the previous list.
            CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UI.UIApplication(currentDocument.Application), RevitAction.GetAvailableMaterials);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Added, deleted and modified ids all count. The refresh runs at most once per change
            // event, on the first Material found. A deleted id no longer resolves to its element,
            // so any deletion counts.
            var changes = e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds());
            foreach (var id in changes)
            {
                if (currentDocument.GetElement(id) is Material || e.GetDeletedElementIds().Contains(id))
                {
                    UpdateMaterials();
                    return;
                }
            }
        }
    }
}
