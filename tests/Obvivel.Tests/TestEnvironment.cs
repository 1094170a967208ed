using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obvivel.Tests
{
	/// <summary>
	/// Points the code's ProgramW6432 paths at a folder of this run's own.
	/// </summary>
	static class TestEnvironment
	{
		public static readonly string ProgramFolder = Path.Combine(Path.GetTempPath(), "obvivel-tests-" + Guid.NewGuid().ToString("N"));

		public static string BimWizardFolder => Path.Combine(ProgramFolder, "BELRITRO", "BIMWizard");

		static TestEnvironment()
		{
			Directory.CreateDirectory(Path.Combine(ProgramFolder, "BELRITRO", "BIMWizard"));
			Environment.SetEnvironmentVariable("ProgramW6432", ProgramFolder);
		}

		public static void Init() { }
	}
}
