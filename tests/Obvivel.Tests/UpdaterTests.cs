using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Obvivel.Tests
{
	public class UpdaterTests
	{
		[Fact]
		public void TheLauncherStartsGupFromItsOwnFolder()
		{
			string folder = Path.Combine(TestEnvironment.ProgramFolder, "Updater");
			Directory.CreateDirectory(folder);
			foreach (var file in new[] { "BwArchiCADUpdater.exe", "GUP.exe" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file), true);

			// Mono's shell execute finds GUP.exe in the current folder, so the launcher is started from its own.
			using (var launcher = Process.Start(new ProcessStartInfo("mono", "BwArchiCADUpdater.exe") { WorkingDirectory = folder, UseShellExecute = false }))
				Assert.True(launcher.WaitForExit(60000));
			// GUP runs on after the launcher has ended, so its log is awaited until its line is written.
			string log = Path.Combine(folder, "GUP.log"), text = "";
			for (int i = 0; i < 300 && !text.Contains(Environment.NewLine); i++, System.Threading.Thread.Sleep(100))
				text = File.Exists(log) ? File.ReadAllText(log) : "";

			Assert.Contains("GUP stand-in started in " + folder, text);
		}
	}
}
