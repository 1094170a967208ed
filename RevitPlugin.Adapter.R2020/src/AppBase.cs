/*
 * Registers a Revit external application that adds a ribbon button, hosts a named-pipe WCF service
 * for an external program, and starts that program on demand. The constructor fills static fields
 * (app name, registry keys, executable, AppPath) that the static Launch and ShowTaskMessage read
 * later, so an instance must be constructed before either is called, and the last instance
 * constructed sets them for all. OnStartup builds the ribbon panel and button, opens the service
 * host at an address built from the Revit process id, and subscribes the abstract Idling and
 * ViewActivated handlers. OnShutdown closes the host and unsubscribes. Launch passes the same
 * process id to the external program so it can reach that pipe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Win32;
using RevitPlugin.Adapter.R2020.Communication;
using RevitPlugin.Services.Communications;

namespace RevitPlugin.Adapter.R2020
{
    public abstract class AppBase : IExternalApplication
    {
        private const string AppRegistryKeyValue = "Path";
        /// <summary>
        /// Id of the Revit process hosting this add-in, read once when the type is initialized; it
        /// names the pipe address in CreateServiceHost and the pid= argument in Launch.
        /// </summary>
        public static readonly int RevitProcessId = GetRevitProcessId();
        private const string RevitProcessIdArgumentPrefix = "pid=";
        /// <summary>
        /// Begins with a space so it stays separate from the process id when appended in Launch,
        /// e.g. pid=1234 revitv=2020.
        /// </summary>
        private const string RevitVersionArgument = " revitv=2020";
        private static string _appRegistryKeyName;
        private static string _appRegistryWow6432NodeKeyName;
        private static string _devProjectName;
        private static string _appExe;
        /// <summary>
        /// Folder holding the external program, resolved by GetAppPath when an instance is
        /// constructed; empty when no location is found.
        /// </summary>
        public static string AppPath;
        private readonly string _serviceEndpoint;
        private readonly string _ribbonPanelName;
        private readonly string _buttonName;
        private readonly string _buttonDescription;
        private readonly Assembly _revitPluginAssembly;
        private readonly string _buttonImageRelativePath;
        private readonly string _buttonToolTip;
        private readonly string _toolTipImageRelativePath;

        public UIApplication UIApplication;

        private ServiceHost Host { get; set; }

        public static string AppName { get; private set; }
        /// <summary>
        /// Returned as-is by RevitConnector.GetCommand for GetAvailableMaterials; stays null until
        /// other code assigns it.
        /// </summary>
        public static string CurrentMaterials;

        protected abstract void OnIdling(object sender, IdlingEventArgs e);
        protected abstract void OnViewActivated(object sender, ViewActivatedEventArgs e);

        protected AppBase(string serviceEndpoint, Assembly revitPluginAssembly, string buttonName, string buttonDescription, string ribbonPanelName, string buttonImageRelativePath, string buttonToolTip, string toolTipImageRelativePath, string appName, string appExe, string appManufacturer, string devProjectName)
        {
            _serviceEndpoint = serviceEndpoint;
            _ribbonPanelName = ribbonPanelName;
            _buttonName = buttonName;
            _buttonDescription = buttonDescription;
            _revitPluginAssembly = revitPluginAssembly;
            _buttonImageRelativePath = buttonImageRelativePath;
            _buttonToolTip = buttonToolTip;
            _toolTipImageRelativePath = toolTipImageRelativePath;
            AppName = appName;
            _devProjectName = devProjectName;
            // Both keys are read for a Path value; GetAppPath tries the Wow6432Node key first,
            // then this one.
            _appRegistryKeyName = $@"HKEY_LOCAL_MACHINE\SOFTWARE\{appManufacturer}\{AppName}";
            _appRegistryWow6432NodeKeyName = $@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\{appManufacturer}\{AppName}";
            _appExe = appExe;
            // Runs after the registry key names and _devProjectName are assigned, because
            // GetAppPath reads them.
            AppPath = GetAppPath();
        }

        public virtual Result OnStartup(UIControlledApplication revitInstance)
        {
            RibbonPanel ribbonPanel = CreateRibbonPanels(revitInstance);
            CreatePushButton(ribbonPanel);
            Host = CreateServiceHost();
            Host.Open();
            revitInstance.Idling += OnIdling;
            revitInstance.ViewActivated += OnViewActivated;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            Host.Close();
            a.Idling -= OnIdling;
            a.ViewActivated -= OnViewActivated;
            return Result.Succeeded;
        }

        /// <summary>
        /// Joins type name, message and stack trace with blank lines between them, e.g. Exception:
        /// IOException, then the message, then the trace.
        /// </summary>
        protected static string WrapExceptionForUserMessage(Exception ex)
        {
            return $"Exception: {ex.GetType().Name}\n\n{ex.Message}\n\n{ex.StackTrace}";
        }

        private ServiceHost CreateServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(RevitConnector), new Uri($"net.pipe://localhost/{RevitProcessId}"));
            host.AddServiceEndpoint(typeof(IRevitConnector), new NetNamedPipeBinding(), _serviceEndpoint);
            host.Faulted += (sender, eventArgs) => { };
            host.Closed += (sender, eventArgs) => { };
            host.Opened += (sender, eventArgs) => { };
            return host;
        }

        /// <summary>
        /// Returns the existing panel whose name matches _ribbonPanelName, so several add-ins can
        /// share one panel; a new panel is created only when none matches.
        /// </summary>
        private RibbonPanel CreateRibbonPanels(UIControlledApplication app)
        {
            // Add all ribbons panel available
            List<RibbonPanel> ribbonPanelAvail = new List<RibbonPanel>();
            ribbonPanelAvail = app.GetRibbonPanels();

            // Check if the Addin name ribbon panel is existing
            if (ribbonPanelAvail.Count() != 0)
            {
                foreach (RibbonPanel panel in ribbonPanelAvail)
                {
                    if (panel.Name == _ribbonPanelName)
                    {
                        return panel;
                    }
                }
            }

            return app.CreateRibbonPanel(_ribbonPanelName);
        }

        private void CreatePushButton(RibbonPanel ribbonPanel)
        {
            // The button runs LaunchCommand, located through its own assembly file and full type
            // name. If the added item is not a PushButton, the method returns without setting
            // images or tooltip.
            if (!(ribbonPanel.AddItem(new PushButtonData(_buttonName, _buttonDescription, typeof(LaunchCommand).Assembly.Location, typeof(LaunchCommand).FullName)) is PushButton pushButton))
                return;

            // Images come from _revitPluginAssembly, which may differ from the assembly holding
            // LaunchCommand; a missing image leaves the property unset.
            UseImageSource(_revitPluginAssembly, _buttonImageRelativePath, image => pushButton.LargeImage = image);
            pushButton.ToolTip = _buttonToolTip;
            UseImageSource(_revitPluginAssembly, _toolTipImageRelativePath, image => pushButton.ToolTipImage = image);
        }

        /// <summary>
        /// Looks up an embedded resource by relative file name, decodes it into a BitmapImage and
        /// passes it to useAction; when no resource name matches or no stream is returned,
        /// useAction is never called.
        /// </summary>
        private static void UseImageSource(Assembly assembly, string relativeFileName, Action<ImageSource> useAction)
        {
            string resourcePath = GetResourcePath(assembly, relativeFileName);

            if (resourcePath == null)
                return;

            Stream imageStream = assembly.GetManifestResourceStream(resourcePath);

            if (imageStream == null)
                return;

            using (imageStream)
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = imageStream;
                // Decodes the whole stream at EndInit, before it is disposed below.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                useAction.Invoke(image);
            }
        }

        private static string GetResourcePath(Assembly assembly, string relativeFileName)
        {
            // Embedded resource names use dots for folders, so Images\Button.png becomes
            // Images.Button.png and matches a name such as Plugin.Images.Button.png by suffix; the
            // first match wins, and null comes back when none ends with it.
            string normalizeName = relativeFileName.Replace(@"\", ".");
            return assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(normalizeName));
        }

        public static TaskDialogResult ShowTaskMessage(string mainInstruction, string mainContent, string expandedContent)
        {
            // The dialog title is AppName, and only a Close button is offered.
            TaskDialog dialog = new TaskDialog(AppName)
            {
                MainInstruction = mainInstruction,
                MainContent = mainContent,
                ExpandedContent = expandedContent,
                CommonButtons = TaskDialogCommonButtons.Close
            };

            return dialog.Show();
        }

        /// <summary>
        /// Resolution order: the Path value under the Wow6432Node registry key, then under the
        /// native key, then a fixed bundle folder under the common application data folder if it
        /// exists, then a build-output folder. A whitespace-only registry value is skipped.
        /// </summary>
        private static string GetAppPath()
        {
            string appRegistryPath = Registry.GetValue(_appRegistryWow6432NodeKeyName, AppRegistryKeyValue, null) as string ?? Registry.GetValue(_appRegistryKeyName, AppRegistryKeyValue, null) as string;

            if (!string.IsNullOrWhiteSpace(appRegistryPath))
                return appRegistryPath;

            string appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources\Gui");
            if (Directory.Exists(appFolderPath))
                return appFolderPath;

            // Development fallback: goes up three levels from the current directory and appends
            // _devProjectName\bin\Debug, e.g. current directory C:\src\Sln\Host\bin\Debug gives
            // C:\src\Sln\<devProjectName>\bin\Debug.
            DirectoryInfo info = new DirectoryInfo(Environment.CurrentDirectory).Parent;
            if (info != null && info.Parent != null && info.Parent.Parent != null)
            {
                DirectoryInfo solutionPath = info.Parent.Parent;
                return Path.Combine(solutionPath.FullName, _devProjectName, "bin", "Debug");
            }

            // Reached only when fewer than three parent folders exist; Launch then combines an
            // empty folder with the executable name.
            return string.Empty;

        }

        private static int GetRevitProcessId()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                return currentProcess.Id;
            }
        }

        public static Process Launch()
        {
            // Reads static state set by the constructor, so an AppBase instance must exist first.
            // UseShellExecute is false, so FileName is started directly with AppPath as working
            // directory.
            string currentAppExe = Path.Combine(AppPath, _appExe);
            string pipeArgument = $"{RevitProcessIdArgumentPrefix}{RevitProcessId}{RevitVersionArgument}";
            return Process.Start(new ProcessStartInfo {Arguments = pipeArgument, FileName = currentAppExe, WorkingDirectory = AppPath, UseShellExecute = false});
        }
    }
}
