using System.Collections.Generic;
using System.Windows;
using Obvivel.Gui.Utilities;
using Obvivel.Gui.ViewModel;
using Obvivel.Gui.Views;
using RevitPlugin.Services.Utility;

namespace Obvivel.Gui
{
    /// <summary>
    /// The start. Revit launches the program with "pid=&lt;process id&gt; revitv=&lt;year&gt;"
    /// (RevitAdapter reads the pid itself); without pid= it is the ArchiCAD flavour, whose version
    /// comes as "acv=&lt;version&gt;".
    /// </summary>
    public partial class App : Application
    {
        private const string AvailableMaterialsFile = "Data/Materials/available_materials.json";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Globals.IsForArchicad = RevitApp.GetArgument(e.Args, "pid=") == null;
            int.TryParse(RevitApp.GetArgument(e.Args, "acv="), out var archicadVersion);
            Globals.ArchicadVersion = archicadVersion;
            Globals.AvailableMaterials = JsonHelper.DeserializeObjectFromJsonFile<Dictionary<string, string>>(DirectoryHelper.BIMWizardPath + AvailableMaterialsFile);

            MainWindow = new MainView();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
