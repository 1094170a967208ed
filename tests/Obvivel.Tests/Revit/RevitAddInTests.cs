/*
 * Drives the Revit 2020 add-in inside a RevitHost, sending commands through DoCommand the way the
 * companion program would. The tests then inspect the project's types, compound-structure layers,
 * parameters, placement requests and the text of shown dialogs. They cover building wall and
 * ceiling types from sample data, material replacement, reuse of an existing type and deletion of
 * refused types. They also cover the material list kept in AppBase.CurrentMaterials and launching
 * and ending the companion program. Each test gets its own RevitHost, disposed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Obvivel.Revit2020;
using RevitPlugin.Adapter.R2020;
using RevitPlugin.Adapter.R2020.Communication;
using RevitPlugin.Services.Communications;
using Xunit;

namespace Obvivel.Tests.Revit
{
	public class RevitAddInTests : IDisposable
	{
		/// <summary>
		/// Revit keeps lengths in feet, and 1 mm is 1/304.8 ft, about 0.0032808, so a 13 mm layer
		/// is expected as 13 * 0.0032808.
		/// </summary>
		private const double FeetPerMillimetre = 0.0032808;
		private readonly RevitHost _revit = new RevitHost();

		public void Dispose() => _revit.Dispose();

		/// <summary>
		/// Single throws when the element has no parameter of that name, or several, so a missing
		/// parameter fails the test right here.
		/// </summary>
		private static string Value(Element element, string name) =>
			element.Parameters.Cast<Parameter>().Single(p => p.Definition.Name == name).AsString();

		private string MaterialName(CompoundStructureLayer layer) => _revit.Project.GetElement(layer.MaterialId).Name;

		/// <summary>
		/// The failure tests set this before the command and check it is unchanged afterwards, even
		/// though the command failed.
		/// </summary>
		private const string UserSharedParameterFile = "/home/user/SharedParameters.txt";

		[Fact]
		public void PaintOfAWallCreatesTheTypeFromTheDataAndRequestsItsPlacement()
		{
			// Maps the data's plasterboard material to an existing project material, so both 13 mm
			// finish layers use "Gypsum Wall Board" instead.
			var replacements = new Dictionary<string, string> { ["materialReplacements"] = "{\"Obvivel Plasterboard 13mm\": \"Gypsum Wall Board\"}" };

			string answer = _revit.DoCommand(RevitAction.Paint, RevitHost.SampleSystem("Obvivel Internal Wall 90"), replacements);

			// The answer only reports queueing, yet the type and its placement request can be
			// checked as soon as DoCommand returns.
			Assert.StartsWith("Command queued successfully in Revit with ", answer);
			WallType wallType = _revit.Types<WallType>("Obvivel Internal Wall 90").Single();
			CompoundStructure structure = wallType.GetCompoundStructure();
			IList<CompoundStructureLayer> layers = structure.GetLayers();
			// The expected layers are finish, stud, membrane and finish, and the membrane is the
			// layer with zero width.
			Assert.Equal(new[] { MaterialFunctionAssignment.Finish1, MaterialFunctionAssignment.Structure, MaterialFunctionAssignment.Membrane, MaterialFunctionAssignment.Finish1 }, layers.Select(l => l.Function).ToArray());
			Assert.Equal(new[] { "Gypsum Wall Board", "Obvivel Steel Stud 64mm", "Obvivel Glasswool Insulation", "Gypsum Wall Board" }, layers.Select(MaterialName));
			Assert.Equal(new[] { 13 * FeetPerMillimetre, 64 * FeetPerMillimetre, 0, 13 * FeetPerMillimetre }, layers.Select(l => l.Width));
			// One shell layer on each side means each outer finish sits outside the core.
			Assert.Equal(1, structure.GetNumberOfShellLayers(ShellLayerType.Exterior));
			Assert.Equal(1, structure.GetNumberOfShellLayers(ShellLayerType.Interior));
			Assert.Equal("OBV-IW-01", Value(wallType, "Model"));
			Assert.Equal("-/60/60", Value(wallType, "FireRating_ANZRS"));
			Assert.Equal("3600", Value(wallType, "MaxWallHeight_NLB"));
			// Paint asks the active UI document to place the new type; Save, in the next test,
			// makes no such request.
			Assert.Same(wallType, _revit.ActiveUIDocument.PlacementRequests.Single());
		}

		[Fact]
		public void SaveOfACeilingCreatesTheTypeWithoutPlacementAndASecondSaveReusesIt()
		{
			_revit.DoCommand(RevitAction.Save, RevitHost.SampleSystem("Obvivel Ceiling 13"));
			// The second Save finds the type by name, so Single below still sees exactly one
			// ceiling type.
			_revit.DoCommand(RevitAction.Save, RevitHost.SampleSystem("Obvivel Ceiling 13"));

			CeilingType ceilingType = _revit.Types<CeilingType>("Obvivel Ceiling 13").Single();
			IList<CompoundStructureLayer> layers = ceilingType.GetCompoundStructure().GetLayers();
			Assert.Equal(new[] { "Obvivel Steel Batten 28mm", "Obvivel Plasterboard 13mm" }, layers.Select(MaterialName));
			Assert.Equal(new[] { 28 * FeetPerMillimetre, 13 * FeetPerMillimetre }, layers.Select(l => l.Width));
			Assert.Empty(_revit.ActiveUIDocument.PlacementRequests);
			// An empty Shown means no dialog appeared on either Save.
			Assert.Equal("", _revit.Shown);
		}

		[Fact]
		public void TheMaterialListFollowsViewActivationAndMaterialChanges()
		{
			// The list is a JSON array of material names, and the connector's
			// GetAvailableMaterials answer is the same string.
			Assert.Equal("[\"Gypsum Wall Board\",\"Default Wall\"]", AppBase.CurrentMaterials);
			Assert.Equal(AppBase.CurrentMaterials, new RevitConnector().GetCommand(RevitAction.GetAvailableMaterials));

			using (var transaction = new Transaction(_revit.Project, "Rename"))
			{
				transaction.Start();
				// After the commit the list shows the new name without the test asking for a
				// refresh; the delete below works the same way.
				_revit.Types<Material>("Default Wall").Single().Name = "Concrete";
				transaction.Commit();
			}

			Assert.Equal("[\"Gypsum Wall Board\",\"Concrete\"]", AppBase.CurrentMaterials);

			using (var transaction = new Transaction(_revit.Project, "Delete"))
			{
				transaction.Start();
				_revit.Project.Delete(_revit.Types<Material>("Concrete").Single().Id);
				transaction.Commit();
			}

			Assert.Equal("[\"Gypsum Wall Board\"]", AppBase.CurrentMaterials);
		}

		[Fact]
		public void AnUnknownLayerFunctionEndsInTheUnableToAddWallsDialog()
		{
			Dictionary<string, string> data = RevitHost.SampleSystem("Obvivel Internal Wall 90");
			// "Structure [9]" is not an accepted layer function, so the first layer fails the
			// check.
			data["Boundaries"] = data["Boundaries"].Replace("Structure [1]", "Structure [9]");
			_revit.Application.SharedParametersFilename = UserSharedParameterFile;

			_revit.DoCommand(RevitAction.Paint, data);

			// The dialog holds the general error and names the failing layer by its 1-based
			// number.
			Assert.Contains(App.UnableToAddWallsError, _revit.Shown);
			Assert.Contains("Layer number 1 has an incorrect or empty function.", _revit.Shown);
			Assert.Empty(_revit.ActiveUIDocument.PlacementRequests);
			// No half-built type is left for a later Paint to reuse.
			Assert.Empty(_revit.Types<WallType>("Obvivel Internal Wall 90"));
			Assert.Equal(UserSharedParameterFile, _revit.Application.SharedParametersFilename);
		}

		// Every template refuses a membrane layer with a width, and any other layer without one.
		[Theory]
		[InlineData("{\"Wrap\": {\"Function\": \"Membrane Layer\", \"Material\": \"Obvivel Wall Wrap\", \"Thickness\": \"1\"}}")]
		[InlineData("{\"Stud\": {\"Function\": \"Structure [1]\", \"Material\": \"Obvivel Steel Stud 64mm\"}}")]
		public void ATemplateWhoseStructureIsRefusedIsDeletedAndTheNextOneTried(string core)
		{
			Dictionary<string, string> data = RevitHost.SampleSystem("Obvivel Internal Wall 90");
			// The new Boundaries holds a core with one layer that the rule above makes every
			// template refuse.
			data["Boundaries"] = "{\"Core\": " + core + "}";
			var duplicates = new List<ElementId>();
			// Records each WallType added during the command; each refused duplicate shows up
			// here.
			_revit.Application.DocumentChanged += (sender, e) => duplicates.AddRange(e.GetAddedElementIds().Where(id => _revit.Project.GetElement(id) is WallType));
			_revit.Application.SharedParametersFilename = UserSharedParameterFile;

			_revit.DoCommand(RevitAction.Paint, data);

			// Two duplicates were made and both were deleted, so neither id resolves any more and
			// no type of that name is left.
			Assert.Equal(2, duplicates.Count);
			Assert.All(duplicates, id => Assert.Null(_revit.Project.GetElement(id)));
			Assert.Empty(_revit.Types<WallType>("Obvivel Internal Wall 90"));
			Assert.Empty(_revit.ActiveUIDocument.PlacementRequests);
			Assert.Equal(UserSharedParameterFile, _revit.Application.SharedParametersFilename);
		}

		[Fact]
		public void ACeilingWhoseStructureIsRefusedIsDeletedAndNotPlaced()
		{
			Dictionary<string, string> data = RevitHost.SampleSystem("Obvivel Ceiling 13");
			// The ceiling gets a membrane layer with a width, which is refused as well, so nothing
			// is kept or placed.
			data["Boundaries"] = "{\"Core\": {\"Wrap\": {\"Function\": \"Membrane Layer\", \"Material\": \"Obvivel Wall Wrap\", \"Thickness\": \"1\"}}}";
			_revit.Application.SharedParametersFilename = UserSharedParameterFile;

			_revit.DoCommand(RevitAction.Paint, data);

			Assert.Empty(_revit.Types<CeilingType>("Obvivel Ceiling 13"));
			Assert.Empty(_revit.ActiveUIDocument.PlacementRequests);
			Assert.Equal(UserSharedParameterFile, _revit.Application.SharedParametersFilename);
		}

		[Fact]
		public void WithoutAnOpenProjectPaintAsksForOneAndTheMaterialListIsNull()
		{
			// This second host has no project open and is disposed at the end of the block, apart
			// from the test's own _revit.
			using (var revit = new RevitHost(openProject: false))
			{
				revit.DoCommand(RevitAction.Paint, RevitHost.SampleSystem("Obvivel Internal Wall 90"));

				Assert.Contains("You must have a project open to add an element.", revit.Shown);
				// Without a document, the worker answers GetAvailableMaterials with null.
				Assert.Null(DispatchQueue.ProcessImmediately<ObvivelRevitWorker>(new UIApplication(revit.Application), RevitAction.GetAvailableMaterials));
			}
		}

		[Fact]
		public void CommandExecuteTakesTheActiveProject()
		{
			string message = null;

			// Only Application is set on the command data, and that is enough for Execute to
			// succeed and to store the active project in variables.doc.
			Result result = new Command().Execute(new ExternalCommandData { Application = new UIApplication(_revit.Application) }, ref message, new ElementSet());

			Assert.Equal(Result.Succeeded, result);
			Assert.Same(_revit.Project, variables.doc);
		}

		[Fact]
		public void LaunchCommandStartsTheCompanionProgramWithThePidAndClosingTheProjectEndsIt()
		{
			// A script under the companion program's name records its arguments and its own pid, then waits.
			AppBase.AppPath = Path.Combine(TestEnvironment.ProgramFolder, "Gui");
			Directory.CreateDirectory(AppBase.AppPath);
			string program = Path.Combine(AppBase.AppPath, "Obvivel.Gui.exe");
			// The script writes pid.txt and arguments.txt by relative path, and the test reads
			// them from AppPath. `exec` makes sleep take over the shell's pid, so the recorded pid
			// is the running process.
			File.WriteAllText(program, "#!/bin/sh\necho $$ > pid.txt\necho \"$@\" > arguments.txt\nexec sleep 60\n");
			// The script needs the execute bit before it can be started as a program.
			Process.Start("chmod", $"+x \"{program}\"").WaitForExit();
			string arguments = Path.Combine(AppBase.AppPath, "arguments.txt");
			string message = null;

			new LaunchCommand().Execute(new ExternalCommandData { Application = new UIApplication(_revit.Application) }, ref message, new ElementSet());

			// Polls for up to 100 × 100 ms, which is 10 seconds, for the launched script to write
			// its arguments.
			for (int i = 0; i < 100 && !File.Exists(arguments); i++)
				Thread.Sleep(100);
			// LaunchCommand passes Revit's process id and the version as "pid=… revitv=2020".
			Assert.Equal($"pid={AppBase.RevitProcessId} revitv=2020", File.ReadAllText(arguments).Trim());
			int pid = int.Parse(File.ReadAllText(Path.Combine(AppBase.AppPath, "pid.txt")));
			// Closing the project is expected to end the companion program, polled again for up to
			// 10 seconds.
			_revit.Project.Close();
			bool Ended()
			{
				// GetProcessById throws ArgumentException when no process has that id, which
				// counts as ended.
				try { using (Process companion = Process.GetProcessById(pid)) return companion.HasExited; }
				catch (ArgumentException) { return true; }
			}
			for (int i = 0; i < 100 && !Ended(); i++)
				Thread.Sleep(100);
			Assert.True(Ended(), "the companion program still runs");
		}
	}
}
