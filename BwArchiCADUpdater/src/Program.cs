/*
 * Starts GUP.exe with the application's base directory as its working directory, then returns
 * without waiting.
 */
using System.Diagnostics;

namespace BwArchiCADUpdater {
	class Program {
		static void Main (string[] args)
		{
			Process process = new Process();
			ProcessStartInfo procStartInfo = new ProcessStartInfo ("GUP.exe") {
				WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory
			};
			process.StartInfo = procStartInfo;
			// Main ends right after Start, so this process exits while GUP.exe keeps running.
			process.Start ();
		}
	}
}
