/*
 * Checks that RevitApp.GetArgument returns the text after a prefix such as "pid=", gives null when
 * no argument has it, and that RevitProcessId is empty outside Revit.
 */
using RevitPlugin.Services.Utility;
using Xunit;

namespace Obvivel.Tests
{
	public class RevitAppTests
	{
		[Fact]
		public void ReadsThePidFromRevitsLaunchArguments()
		{
			Assert.Equal("4120", RevitApp.GetArgument(new[] { "Obvivel.Gui.exe", "pid=4120", "revitv=2020" }, "pid="));
			Assert.Null(RevitApp.GetArgument(new[] { "Obvivel.Gui.exe", "revitv=2020" }, "pid="));
			// This test run was not started by Revit.
			Assert.True(string.IsNullOrEmpty(RevitApp.RevitProcessId));
		}
	}
}
