/*
 * Hooks Revit's view, idling and document-change events to keep a cached list of the project's
 * material names current and to run queued wizard requests. Activating a view records its
 * document, builds a UIApplication from it and reloads the materials. Later edits that add, change
 * or delete a material reload them again. Idle-time processing hands the queue to
 * ObvivelRevitWorker inside Revit's API context, and a failure there is shown to the user as a
 * task message chosen by exception type.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using diag = System.Diagnostics;
using io = System.IO;
using RevitPlugin.Adapter.R2018.Communication;
using RevitPlugin.Services.Communications;
using reg = Microsoft.Win32.Registry;
using diagProc = System.Diagnostics.Process;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using RevitPlugin.Adapter.R2018;
using System.Linq;
using ui = System.Windows.Forms;

namespace Obvivel.Revit2018
{
    /// <summary>
    /// Ribbon add-in entry point. The base class takes the connector endpoint, ribbon and tooltip
    /// settings, and the companion app's executable and project names.
    /// </summary>
    public class App : AppBase
    {
        /// <summary>
        /// Shared title for all three idle-time failure messages below, whatever the request was.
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
        /// Null until the first view activation. UpdateMaterials and OnDocumentChanged both read
        /// it, so they depend on OnViewActivated having run first.
        /// </summary>
        private Document currentDocument;
        
        public App() : base(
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
            UIApplication = new UIApplication(currentDocument.Application);

            UpdateMaterials();
            // Removing before adding keeps exactly one subscription, however many times a view is
            // activated.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Only a UIApplication sender is processed; any other sender skips the queue.
            if (sender is UIApplication uiApp)
            {
                // The catches run most specific first: an ArgumentException gets the database
                // advice, an IOException the permissions advice, and anything else the restart
                // advice.
                try
                { 
                    DispatchQueue.ProcessQueue<ObvivelRevitWorker>(uiApp);
                }
                catch (ArgumentException ex)
                {
                    ShowTaskMessage(UnableToAddWallsError, "Update Obvivel BIM Wizard or contact Obvivel Support for an updated Master Wall Database.", WrapExceptionForUserMessage(ex));
                }
                catch (System.IO.IOException ex)
                {
                    ShowTaskMessage(UnableToAddWallsError, "Permissions for Obvivel BIM Wizard are incorrect. If problems persist, reinstall Obvivel BIM Wizard.", WrapExceptionForUserMessage(ex));
                }
                catch (System.Exception ex)
                {
                    ShowTaskMessage(UnableToAddWallsError, "An unknown error has occured. If the problem persists, restart Revit.", WrapExceptionForUserMessage(ex));
                }
            }                
        }

        public void UpdateMaterials()
        {
            UIApplication uiApplication = new UIApplication(currentDocument.Application);
            // ObvivelRevitWorker.DoGet answers this action with a JSON array of material names, or
            // null when no project is open.
            CurrentMaterials =  DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(uiApplication, RevitAction.GetAvailableMaterials);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Union removes duplicate ids, so an element that was both added and modified is
            // checked once. A deleted id no longer resolves to its element, so any deletion counts.
            var elementIds = e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds());
            foreach (var id in elementIds)
            {
                // The cast gives null for any element that is not a Material.
                var element = currentDocument.GetElement(id) as Material;
            
                if (element != null || e.GetDeletedElementIds().Contains(id))
                {
                    UpdateMaterials();
                    // One refresh covers the whole batch, so the loop stops at the first hit.
                    break;
                }
            }
        }
    }
}
