using System;
using RevitPlugin.Services.Communications;

namespace Obvivel.Gui.Services
{
    /// <summary>
    /// Receives Revit's answers to the commands sent through RevitAdapter.
    /// </summary>
    public class RevitCallback : IRevitCallback
    {
        public void RecieveResponse(RevitAction action, string response)
        {
            Console.WriteLine($"Revit {action}: {response}");
        }
    }
}
