using System;
using System.Linq;

namespace RevitPlugin.Services.Utility
{
	/// <summary>
	/// The Revit instance that started this program. Revit passes "pid=&lt;process id&gt; revitv=&lt;version&gt;".
	/// </summary>
	public static class RevitApp
	{
		private const string RevitProcessIdArgumentPrefix = "pid=";

		/// <summary>
		/// The Revit process id from the command line, or null when the program was not started by Revit.
		/// </summary>
		public static string RevitProcessId => GetArgument(Environment.GetCommandLineArgs(), RevitProcessIdArgumentPrefix);

		/// <summary>
		/// The value of the first argument that starts with prefix, or null.
		/// </summary>
		public static string GetArgument(string[] args, string prefix)
		{
			return args.Where(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(prefix.Length)).FirstOrDefault();
		}
	}
}
