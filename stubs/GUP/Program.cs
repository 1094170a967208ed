// Stand-in for the GUP.exe updater that BwArchiCADUpdater starts: it checks for no update and
// only reports that it was started, and from which folder.
using System;
using System.IO;

namespace GUP
{
	class Program
	{
		static void Main(string[] args)
		{
			string line = $"GUP stand-in started in {Environment.CurrentDirectory} from {AppDomain.CurrentDomain.BaseDirectory}";
			Console.WriteLine(line);
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GUP.log"), line + Environment.NewLine);
		}
	}
}
