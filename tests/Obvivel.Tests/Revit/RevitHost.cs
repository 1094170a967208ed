using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Obvivel.Revit2020;
using RevitPlugin.Adapter.R2020.Communication;
using RevitPlugin.Services.Communications;
using Xunit;

namespace Obvivel.Tests.Revit
{
	class ResponseRecorder : IRevitCallback
	{
		public readonly TaskCompletionSource<string> Response = new TaskCompletionSource<string>();

		public void RecieveResponse(RevitAction action, string response) => Response.TrySetResult(response);
	}

	/// <summary>
	/// The add-in in a Revit session of the stand-in, with a project made from Template.rte active.
	/// App's Idling and ViewActivated handlers are attached as AppBase.OnStartup attaches them
	/// (OnStartup itself can't run under Mono: it builds a WPF ribbon image). The bundle files come
	/// from the build output and the temporary folder is the run's own. Task dialogs are read from
	/// the console.
	/// </summary>
	sealed class RevitHost : App, IDisposable
	{
		private static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
		private readonly TextWriter _console = Console.Out;
		private readonly StringWriter _shown = new StringWriter();

		public readonly Application Application = new Application();
		public readonly UIControlledApplication UI;
		public readonly Document Project;

		public RevitHost(bool openProject = true)
		{
			string resources = Path.Combine(Output, "BIMWIZARD.bundle", "Contents", "Resources");
			variables.RevitFamilyDataPath = Path.Combine(resources, "Obvivel Material Data.R2020.dat");
			variables.ObvivelSharedParameterFilePath = Path.Combine(resources, "Obvivel_SharedParameterFile.txt");
			variables.TempFolderPath = Path.Combine(TestEnvironment.ProgramFolder, "Temp");
			variables.TempRevitMaterialPath = Path.Combine(variables.TempFolderPath, "ObvivelMaterialData.rfa");
			Console.SetOut(_shown);
			UI = new UIControlledApplication(Application);
			UI.Idling += OnIdling;
			UI.ViewActivated += OnViewActivated;
			if (!openProject)
				return;
			Project = Application.NewProjectDocument(Path.Combine(Output, "Revit", "Template.rte"));
			UI.ActivateView(Types<View>().Single());
		}

		/// <summary>What the task dialogs showed.</summary>
		public string Shown => _shown.ToString();

		public UIDocument ActiveUIDocument => new UIApplication(Application).ActiveUIDocument;

		public List<T> Types<T>(string name = null) where T : Element =>
			new FilteredElementCollector(Project).OfClass(typeof(T)).ToElements().Cast<T>().Where(e => name == null || e.Name == name).ToList();

		public static Dictionary<string, string> SampleSystem(string revitFamilyTypeName) =>
			JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(Path.Combine(Output, "Revit", "Walls.json")))
				.Single(s => s["RevitFamilyTypeName"] == revitFamilyTypeName);

		/// <summary>
		/// Sends the command as the companion program does, over a NetTcp channel to RevitConnector,
		/// then lets Revit go idle. Gives the add-in's answer.
		/// </summary>
		public string DoCommand(RevitAction action, Dictionary<string, string> data, Dictionary<string, string> additionalData = null)
		{
			var callback = new ResponseRecorder();
			using (var host = new NetTcpTestHost(typeof(RevitConnector), typeof(IRevitConnector), callback))
			{
				var factory = new DuplexChannelFactory<IRevitConnector>(host.Callback, new NetTcpBinding(SecurityMode.None), host.Address);
				try
				{
					factory.CreateChannel().DoCommand(action, data, additionalData);
					Assert.True(callback.Response.Task.Wait(TimeSpan.FromSeconds(20)), "the add-in did not answer");
				}
				finally
				{
					factory.Abort();
				}
			}
			UI.RaiseIdling();
			return callback.Response.Task.Result;
		}

		public void Dispose() => Console.SetOut(_console);
	}
}
