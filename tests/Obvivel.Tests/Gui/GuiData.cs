using System;
using System.IO;
using System.Linq;
using Obvivel.Gui.Models;
using Obvivel.Gui.Utilities;

namespace Obvivel.Tests.Gui
{
	/// <summary>
	/// Gives the GUI's code the data it ships with: the Data folder copied into the run's BIMWizard
	/// folder, the sample database rebuilt from its JSON (other tests drop collections), and the
	/// per-user files in the run's own folder.
	/// </summary>
	static class GuiData
	{
		public static string DataFolder => Path.Combine(TestEnvironment.BimWizardFolder, "Data");

		public static void Init()
		{
			TestEnvironment.Init();
			if (!Directory.Exists(DataFolder))
				ArchicadMaterialHelper.CopyAll(new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")), new DirectoryInfo(DataFolder));

			Obvivel.DataAccessLayer.Example.Program.BuildSampleDatabase(Path.Combine(DataFolder, "Database"));

			var userFolder = Path.Combine(TestEnvironment.ProgramFolder, "User", Guid.NewGuid().ToString("N"));
			DirectoryHelper.UserFolderDbPath = Path.Combine(userFolder, "UserFolders.json");
			DirectoryHelper.MaterialsReplacementDbPath = Path.Combine(userFolder, "MaterialsReplacement.json");
		}

		public static CustomTypeName Name(params CustomTypeNamePart[] parts) => new CustomTypeName { Parts = parts.ToList() };

		public static CustomTypeNamePart Field(string key) => new CustomTypeNamePart { PredefinedField = new FieldInfo { Key = key, Title = key } };
	}
}
