/*
 * Covers the materials replacement service in two ways: asking a Revit test host for its project
 * materials through the adapter over a net.tcp duplex channel, and storing replacement choices in
 * the materials file. The stored choices are laid over the default material keys, so keys outside
 * the defaults are dropped and unset ones read as null.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;
using Obvivel.Tests.Revit;
using RevitPlugin.Adapter.R2020.Communication;
using RevitPlugin.Services.Communications;
using RevitPlugin.Services.Communications.Implementation;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class MaterialsReplacementServiceTests
	{
		public MaterialsReplacementServiceTests()
		{
			GuiData.Init();
		}

		[Fact]
		public void TheRevitProjectsMaterialsAreAskedForThroughTheAdapter()
		{
			using (var revit = new RevitHost())
			using (var host = new NetTcpTestHost(typeof(RevitConnector), typeof(IRevitConnector), new RevitCallback()))
			{
				// The duplex factory carries the host's callback so the channel can receive
				// replies.
				var factory = new DuplexChannelFactory<IRevitConnector>(host.Callback, new NetTcpBinding(SecurityMode.None), host.Address);
				try
				{
					var service = new MaterialsReplacementService(new RevitAdapter(factory));

					Assert.Equal(new List<string> { "Gypsum Wall Board", "Default Wall" }, service.GetLatestRevitMaterials());

					// Resetting with no row selected changes nothing.
					var viewModel = new MaterialsReplacementViewModel(service, new FileService());
					var rows = viewModel.ReplacementsDictionary.ToList();
					viewModel.ResetMaterialCommand.Execute(null);
					viewModel.Cleanup();
					Assert.Equal(rows, viewModel.ReplacementsDictionary);
				}
				finally
				{
					// Aborted in finally so the channel does not outlive the hosts.
					factory.Abort();
				}
			}
		}

		[Fact]
		public void SavedReplacementsAreLaidOverTheDefaultMaterials()
		{
			// No adapter is needed: the saved-material calls never reach Revit.
			var service = new MaterialsReplacementService(null);

			var first = service.GetSavedMaterials();
			// The first read creates the materials file.
			Assert.True(File.Exists(DirectoryHelper.MaterialsReplacementDbPath));
			Assert.Equal(service.GetDefaultMaterials().Keys, first.Keys);
			Assert.All(first.Values, Assert.Null);

			// Not_A_Standard is not a default key, so it is dropped on save.
			service.SetSavedMaterials(new Dictionary<string, string> { ["Air_Barrier"] = "Project Wrap", ["Not_A_Standard"] = "X" });
			var saved = service.GetSavedMaterials();

			Assert.Equal("Project Wrap", saved["Air_Barrier"]);
			Assert.Null(saved["Wood_Stud_Generic"]);
			Assert.False(saved.ContainsKey("Not_A_Standard"));
			Assert.Contains("Project Wrap", service.GetSavedMaterialsSerialized());
		}
	}
}
