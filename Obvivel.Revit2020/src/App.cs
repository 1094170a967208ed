using System;
using System.Linq;
using RevitPlugin.Adapter.R2020;
using RevitPlugin.Adapter.R2020.Communication;
using RevitPlugin.Services.Communications;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Obvivel.Revit2020
{
	/// <summary>
	/// Gives AppBase the pipe endpoint, ribbon button and companion app details, then keeps the
	/// active project's material list current for the app.
	/// </summary>
	public class App : AppBase
	{
		// For user messaging for this add-in
		public const string UnableToAddWallsError = "Unable to add walls to Revit";
		#region Revit Button Texting
		// For Revit and name endpoint for the pipe
		private const string ServiceEndpoint = "RevitConnector";

		// For the ribbon button
		private const string ButtonName = "Obvivel";
		private const string ButtonDescription = "BIMWIZARD";
		private const string RibbonPanelName = "Obvivel";
		private const string ButtonToolTip = "Obvivel BIM Plugin, select and apply Obvivel Walls and Ceilings to your project.";
		private const string ButtonImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Button-Big.png";
		private const string ToolTipImageRelativePath = @"Resources\Media\Images\Obvivel-Ribbon-Tooltip.png";
		// The aggregate service
		private const string AppName = "Obvivel BIM Wizard";
		private const string AppManufacturer = "Obvivel";
		// The executable or file to run if the application is not already running
		private const string AppExe = "Obvivel.Gui.exe";
		// The namespace hosting the IRevitWorker
		// This entire assembly will be searched to bind a concrete instance of the IRevitWorker type
		private const string DevProjectName = "Obvivel.Gui";
		#endregion

		/// <summary>
		/// Set on every view activation. UpdateMaterials and OnDocumentChanged read it, so it
		/// follows whichever project was last activated.
		/// </summary>
		private Document currentDocument;

		public App()
			: base(ServiceEndpoint, typeof(App).Assembly, ButtonName, ButtonDescription, RibbonPanelName, ButtonImageRelativePath, ButtonToolTip, ToolTipImageRelativePath, AppName, AppExe, AppManufacturer, DevProjectName)
		{
		}

		protected override void OnViewActivated(object sender, ViewActivatedEventArgs e)
		{
			// Must be stored before UpdateMaterials, which builds its UIApplication from this
			// document.
			currentDocument = e.CurrentActiveView.Document;		// Store the current document

			UIApplication = new UIApplication(currentDocument.Application);		// Store the UIApp

			UpdateMaterials();		// Check and update the materials

			// Subscribe to the document changed event
			UIApplication.Application.DocumentChanged -= OnDocumentChanged;
			// The removal just above keeps a single subscription. Without it, each view activation
			// would add another handler and a material edit would trigger one refresh per
			// activation.
			UIApplication.Application.DocumentChanged += OnDocumentChanged;
		}

		/// <summary>
		///     This is triggered on the single pipe thread, in the context of Revit,
		///     It is triggered when the aggregate service receives a request for data from the client application
		///     once the Dispatcher for queued items to the pipe is set here and the action is handled by the
		///     <see cref="IRevitWorker" />, it will be disposed. For additional requests to read document data,
		///     a new pipe will be instantiated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnIdling(
			object sender, IdlingEventArgs e)
		{
			var app = sender as UIApplication;
			// Only a UIApplication sender can process the queue; any other sender skips this idle
			// tick.
			if (app == null)
			{
				return;
			}

			try
			{
				// Errors are caught here so they reach the user as a task message instead of
				// escaping the Idling handler. The specific catches must stay ahead of the general
				// Exception catch.
				DispatchQueue.ProcessQueue<ObvivelRevitWorker>(app);
			}
			catch (ArgumentException argEx)
			{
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

		/// <summary>
		///     Invokes the current document materials list retrieve
		///     This is a synchronous invocation for the list to be populated prior to returning
		/// </summary>
		public void UpdateMaterials()
		{
			AppBase.CurrentMaterials = DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UIApplication(currentDocument.Application), RevitAction.GetAvailableMaterials);
		}

		/// <summary>
		///     Core document changed event used to monitor document's material changed
		///     There is no "material changed" event so we have to monitor document changed and only
		///     call the document material list if the current change modified a material element
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			// Added, deleted and modified ids are scanned together, because any of them may be a
			// material. A deleted id no longer resolves to its element, so any deletion counts.
			foreach (ElementId changedElementId in e.GetAddedElementIds().Union(e.GetDeletedElementIds()).Union(e.GetModifiedElementIds()))
			{
				var matchedElement = currentDocument.GetElement(changedElementId) as Material;
				if (matchedElement != null || e.GetDeletedElementIds().Contains(changedElementId))
				{
					// One refresh covers the whole change, so stop at the first material found.
					UpdateMaterials();
					break;
				}
			}
		}
	}
}
