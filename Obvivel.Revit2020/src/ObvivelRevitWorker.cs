using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2020;
using RevitPlugin.Adapter.R2020.Helpers;
using RevitPlugin.Adapter.R2020.Worker;
using RevitPlugin.Services.Communications;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using System.IO;
using Obvivel.Revit2020.Worker.ReadDB;
using static Obvivel.Revit2020.Worker.ReadDB.Program.RevitData;
using RevitWorkerElements = Obvivel.Revit2020.Worker.RevitWorkerElements;

namespace Obvivel.Revit2020
{
	/// <summary>
	/// Runs queued requests from the companion app. DoWork handles Paint and Save, and DoGet returns
	/// the material names.
	/// </summary>
	public class ObvivelRevitWorker : RevitWorker
	{
		/// <summary>
		///     This is the main logic to add a revit element/family.
		///     When completed, it will call Dispose on this instance from the AppBase
		/// </summary>
		/// <param name="uiApp"></param>
		/// <param name="action"></param>
		/// <param name="additionalData"></param>
		public override void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
		{
			// The base call runs first because RevitUIApp, read next, relies on it.
			base.DoWork(uiApp, action, getDataFunc, additionalData);
			// With no active UI document, ActiveDocument keeps its prior value. A null value means
			// no project is open.
			if (RevitUIApp.ActiveUIDocument != null)
			{
				ActiveDocument = RevitUIApp.ActiveUIDocument.Document;
			}

			if (ActiveDocument == null)
			{
				DisplayErrorMessage("You must have a project open to add an element.");
				return;
			}
			// The dynamic data coming from the other application
			// You need deserialize the dynamic data into objects based on what the client sent over

			var uiApplication = RevitUIApp;
			var uiDocument = uiApplication.ActiveUIDocument;
			var application = uiApplication.Application;
			var document = uiDocument.Document;

			// The payload is converted once and used by both Paint and Save.
			var revitElement = Program.ConvertDbObjectToRevitElement(getDataFunc().Dictionary);

			if (RevitAction.Paint.Equals(action))
			{
				// Defaults to no replacements. When additionalData is present it must contain the
				// "materialReplacements" key, or the indexer throws.
				Dictionary<string, string> materialReplacements = new Dictionary<string, string>();

				if (additionalData != null)
				{
					materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
				}

				// Wall and Ceiling are checked separately, so any other element type does nothing.
				if (RevitElementType.Wall == revitElement.RevitElementType)
				{
					var newWallType = Command.CreateRevitWallType(uiApplication, uiDocument, document, revitElement, materialReplacements);

					// Null means no template could be turned into the type, so no placement is
					// started.
					if (newWallType != null)
					{
						Command.DrawWallInProject(uiApplication, uiDocument, document, newWallType);
					}
				}

				if (revitElement.RevitElementType == RevitElementType.Ceiling)
				{
					var newCeilingType = Command.CreateRevitCeilingType(uiApplication, uiDocument, document, revitElement, materialReplacements);

					if (newCeilingType != null)
					{
						Command.DrawCeilingInProject(uiApplication, uiDocument, document, newCeilingType);
					}
				}
			}
			else if (RevitAction.Save.Equals(action))
			{
				// Save creates or finds the type but never starts placement.
				Dictionary<string, string> materialReplacements = new Dictionary<string, string>();

				if (additionalData != null)
				{
					materialReplacements = JsonConvert.DeserializeObject<Dictionary<string, string>>(additionalData["materialReplacements"]);
				}

				if (RevitElementType.Wall == revitElement.RevitElementType)
				{
					Command.CreateRevitWallType(uiApplication, uiDocument, document, revitElement, materialReplacements);
				}

				if (revitElement.RevitElementType == RevitElementType.Ceiling)
				{
					Command.CreateRevitCeilingType(uiApplication, uiDocument, document, revitElement, materialReplacements);
				}
			}
		}

		/// <summary>
		///     Retrieval of some dynamic data from Revit to return to the client that invoked this service
		///     We are populating the document's materials list here and returning it to the UI to be used in replacement boxes
		/// </summary>
		/// <param name="uiApp"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		public override string DoGet(UIApplication uiApp, RevitAction action)
		{
			base.DoGet(uiApp, action);

			var uiApplication = RevitUIApp;
			var uiDocument = uiApplication.ActiveUIDocument;
			// With no project open there is no material list to give.
			if (uiDocument == null)
			{
				return null;
			}
			var application = uiApplication.Application;
			var document = uiDocument.Document;

			if (RevitAction.GetAvailableMaterials.Equals(action))
			{
				// Only material names are sent, as a JSON array of strings.
				return JsonConvert.SerializeObject(RevitWorkerElements.GetMaterialList(document).Select(x => x.Name));
			}


			// Actions other than GetAvailableMaterials return null.
			return null;
		}

		private void AddElement()
		{
		}

		/// <summary>
		///     Helper method standardizes messaging back the client via the ShowTaskMessage method as we are currently hosting a
		///     pipe server on the application
		/// </summary>
		/// <param name="message"></param>
		private void DisplayErrorMessage(string message)
		{
			AppBase.ShowTaskMessage("Unable to add element", message, "");
		}
	}

	/// <summary>
	/// Manual mode: every change below opens its own Transaction.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class Command : IExternalCommand
	{
		// This is to hold the MEP materials
		public static List<Material> docMaterialsList = new List<Material>();

		// This is a collection of paths for memory cleanup
		public static List<string> noMaterialList = new List<string>();

		/// <summary>
		/// Only fills the shared variables globals and makes no document change.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			variables.uiapp = commandData.Application;
			variables.uidoc = variables.uiapp.ActiveUIDocument;
			variables.app = variables.uiapp.Application;
			variables.doc = variables.uidoc.Document;

			return Result.Succeeded;
		}

		#region Make in Revit
		public static void DrawCeilingInProject(UIApplication uiapp, UIDocument uidoc, Document doc, CeilingType newCeilingType)
		{
			// Null when no ceiling type was created, and then nothing is posted.
			if (newCeilingType != null)
			{
				// The placement request is posted, and Revit starts placement after this call
				// returns.
				uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
			}
		}

		/// <summary>
		///     Method to take specified wall type and send it to the user.  It will stand by to place the specified wall type.
		/// </summary>
		/// <param name="uiapp"></param>
		/// <param name="uidoc"></param>
		/// <param name="doc"></param>
		/// <param name="wt"></param>
		public static void DrawWallInProject(UIApplication uiapp, UIDocument uidoc, Document doc, WallType wt)
		{
			if (wt != null)
			{
				uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
			}
		}
		#endregion

		#region Creation of a wall type in the project
		/// <summary>
		///     Method to take Obvivel Wall properties from JSON and create a valid "wall type" in the current Revit project.
		/// </summary>
		/// <param name="uiapp"></param>
		/// <param name="uidoc"></param>
		/// <param name="doc"></param>
		/// <param name="revitElement"></param>
		/// <param name="materialReplacements"></param>
		public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
		{
			variables.uiapp = uiapp;
			variables.uidoc = variables.uiapp.ActiveUIDocument;
			variables.app = variables.uiapp.Application;
			variables.doc = variables.uidoc.Document;

			var materialidlist = new List<int>();
			WallType newWallType = null;

			// A type with this name is returned as is. Its parameters and layers are not
			// rewritten, so a repeated Paint reuses it.
			newWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);

			if (newWallType != null)
			{
				return newWallType;
			}

			var basicWalls = RevitWorkerElements.GetBasicWallTypeToDuplicate(doc);

			// Tries each template in turn until one yields a type with valid layers. If all fail,
			// the result is null.
			foreach (var basicWall in basicWalls)
			{
				if (basicWall != null)
				{
					if (NewRevitWallType(doc, revitElement, materialReplacements, basicWall, out newWallType))
					{
						break;
					}
				}
			}

			return newWallType;
		}

		private static bool NewRevitWallType(Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
		{
			using (var trans = new Transaction(doc, "Creating Wall"))
			{
				trans.Start();

				// Keeps the user's shared parameter file so it can be put back once the layers are
				// set, or when a step fails.
				variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;

				doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

				try
				{
					// Cloning the selected basic wall chosen by the user.
					newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

					// Clears values inherited from the template before the Obvivel parameters are
					// written.
					RevitWorkerElements.BlankAllParameterValues(newWallType);

					RevitWorkerElements.AddParameters(doc, newWallType, revitElement);

					RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

					trans.Commit();
				}
				catch (Exception)
				{
					// The user's file is restored before the exception is passed on; leaving the
					// using block rolls the duplicate back.
					doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
					throw;
				}
			}

			using (var trans = new Transaction(doc, "Adding Wall Layers"))
			{
				// Materials and layers are built before Start, so these helpers run outside this
				// transaction.
				CompoundStructure layers;
				try
				{
					RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

					layers = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
				}
				catch (Exception)
				{
					// The user's file is restored and the half-built type deleted before the
					// exception is passed on.
					doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
					using (var cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
					{
						cleanupTrans.Start();
						doc.Delete(newWallType.Id);
						cleanupTrans.Commit();
					}
					throw;
				}

				trans.Start();

				try
				{
					newWallType.SetCompoundStructure(layers);
					doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
					trans.Commit();
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);


					// Disposing the started, uncommitted transaction rolls back the layer change.
					// The duplicated type is then deleted in its own transaction.
					trans.Dispose();
					doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

					using (var cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
					{
						cleanupTrans.Start();

						doc.Delete(newWallType.Id);

						cleanupTrans.Commit();
					}
					// Returning false with a null type makes the caller try the next template.
					newWallType = null;
					return false;
				}
			}

			return true;
		}
		#endregion

		#region Ceiling
		/// <summary>
		///     Method to take Obvivel Ceiling properties from JSON and create a valid "ceiling type" in the current Revit project.
		/// </summary>
		/// <param name="uiapp"></param>
		/// <param name="uidoc"></param>
		/// <param name="doc"></param>
		/// <param name="revitElement"></param>
		/// <param name="materialReplacements"></param>
		public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
		{
			variables.uiapp = uiapp;
			variables.uidoc = variables.uiapp.ActiveUIDocument;
			variables.app = variables.uiapp.Application;
			variables.doc = variables.uidoc.Document;

			CeilingType newCeilingType = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);

			if (newCeilingType != null)
			{
				return newCeilingType;
			}

			// Ceilings use a single template. When none is found, or its layers are refused, the
			// method returns null.
			var basicCeiling = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);

			if (basicCeiling != null)
			{
				using (var trans = new Transaction(doc, "Create Ceiling"))
				{
					trans.Start();

					variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename;

					doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;

					try
					{
						// Cloning the basic ceiling type.
						newCeilingType = basicCeiling.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;

						RevitWorkerElements.BlankAllParameterValues(newCeilingType);

						RevitWorkerElements.AddParameters(doc, newCeilingType, revitElement);

						RevitWorkerElements.AddParametersCeiling(doc, newCeilingType, revitElement);

						trans.Commit();
					}
					catch (Exception)
					{
						doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
						throw;
					}

				}

				using (var trans = new Transaction(doc, "Adding Ceiling Layers"))
				{
					// Ceiling layers use the same material creation as walls.
					CompoundStructure layers;
					try
					{
						RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

						layers = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, newCeilingType);
					}
					catch (Exception)
					{
						doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
						using (var cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
						{
							cleanupTrans.Start();
							doc.Delete(newCeilingType.Id);
							cleanupTrans.Commit();
						}
						throw;
					}

					trans.Start();

					// As for walls, a refused layer set rolls back and the duplicated type is deleted.
					try
					{
						newCeilingType.SetCompoundStructure(layers);
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						trans.Dispose();
						doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

						using (var cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
						{
							cleanupTrans.Start();

							doc.Delete(newCeilingType.Id);

							cleanupTrans.Commit();
						}
						return null;
					}

					doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

					trans.Commit();
				}
			}
			return newCeilingType;
		}
		#endregion
	}



	#region Variables
	/// <summary>
	/// Process-wide state. The uiapp, uidoc, app and doc fields are overwritten by each Create call
	/// and by Execute.
	/// </summary>
	public static class variables
	{

		#region Globals

		/// <summary>
		///     Executing variables for Revit so we can use across more than one method.
		/// </summary>
		public static UIApplication uiapp;
		public static UIDocument uidoc;
		public static Autodesk.Revit.ApplicationServices.Application app;
		public static Document doc;

		#endregion

		#region File Paths

		/// <summary>
		/// The bundle's resources under the common application data folder. The data files and
		/// shared parameter file are read from here.
		/// </summary>
		public static string ResourcesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources");

		public static string ImagePath => Path.Combine(ResourcesPath, @"Media\Images");
		#endregion

		#region Data Files
		/// <summary>
		///     Obvivel Master Material Database
		/// </summary>
		public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, "Obvivel Material Data.R2020.dat");

		/// <summary>
		///     Obvivel Shared Parameter File
		/// </summary>
		public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");

		/// <summary>
		///     Keep track of the pre-existing shared parameter file, to re-assign it if needed
		/// </summary>
		public static string existingSharedParameterFilePath = "";

		/// <summary>
		///     This is the name for the Folder created in the TEMP directory.
		/// </summary>
		public static string AppName = "Obvivel BIM Wizard";

		/// <summary>
		///     This path is the TEMP path in the current users app data location
		///     You should use this considering the implications of Revit and multi-user credentials requirements
		/// </summary>
		public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);

		/// <summary>
		///     RFA version of the Obvivel Material Data file.
		/// </summary>
		public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");

		#endregion

	}
	#endregion



}
