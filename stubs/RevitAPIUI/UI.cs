// Stand-in for Autodesk Revit 2020's user interface API (RevitAPIUI.dll), written from the
// Obvivel add-in's calls; Revit itself is not rebuilt. UIControlledApplication also plays the
// host: it makes a view active and raises Idling, as Revit does. Ribbon panels, placement
// requests and task dialogs are recorded or reported rather than shown.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
	public enum Result { Succeeded = 0 }
	public enum TaskDialogCommonButtons { Close }
	public enum TaskDialogResult { Close }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public class ExternalCommandData
	{
		public UIApplication Application { get; set; }
	}

	/// <summary>The session's user interface: every UIApplication of one Application shares its active document.</summary>
	public class UIApplication
	{
		private static readonly Dictionary<Application, UIDocument> Active = new Dictionary<Application, UIDocument>();

		public UIApplication(Application application) { Application = application; }

		public Application Application { get; }

		/// <summary>Null while no document is active.</summary>
		public UIDocument ActiveUIDocument => Active.TryGetValue(Application, out UIDocument active) ? active : null;

		internal static void Activate(Document document)
		{
			if (!Active.TryGetValue(document.Application, out UIDocument active) || active.Document != document)
				Active[document.Application] = new UIDocument(document);
		}
	}

	public class UIDocument
	{
		internal UIDocument(Document document) { Document = document; }

		public Document Document { get; }

		/// <summary>The types posted for placement, in order; Revit would let the user place the last one.</summary>
		public List<ElementType> PlacementRequests { get; } = new List<ElementType>();

		public void PostRequestForElementTypePlacement(ElementType elementType) => PlacementRequests.Add(elementType);
	}

	/// <summary>What an external application gets at start-up; here also the host that raises its events.</summary>
	public class UIControlledApplication
	{
		private readonly Application _application;
		private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

		public UIControlledApplication(Application application) { _application = application; }

		public event EventHandler<IdlingEventArgs> Idling;
		public event EventHandler<ViewActivatedEventArgs> ViewActivated;

		public List<RibbonPanel> GetRibbonPanels() => new List<RibbonPanel>(_panels);

		public RibbonPanel CreateRibbonPanel(string panelName)
		{
			var panel = new RibbonPanel(panelName);
			_panels.Add(panel);
			return panel;
		}

		/// <summary>Host: makes the view's document the active one and raises ViewActivated.</summary>
		public void ActivateView(View view)
		{
			UIApplication.Activate(view.Document);
			ViewActivated?.Invoke(new UIApplication(_application), new ViewActivatedEventArgs(view));
		}

		/// <summary>Host: raises Idling with a UIApplication as the sender, as Revit does when it is idle.</summary>
		public void RaiseIdling() => Idling?.Invoke(new UIApplication(_application), new IdlingEventArgs());
	}

	public class RibbonPanel
	{
		internal RibbonPanel(string name) { Name = name; }

		public string Name { get; }

		public RibbonItem AddItem(RibbonItemData itemData) => new PushButton();
	}

	public abstract class RibbonItemData
	{
	}

	/// <summary>A button that would run the external command className from the assembly file assemblyName.</summary>
	public class PushButtonData : RibbonItemData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) { }
	}

	public abstract class RibbonItem
	{
	}

	public class PushButton : RibbonItem
	{
		internal PushButton() { }

		public ImageSource LargeImage { get; set; }
		public string ToolTip { get; set; }
		public ImageSource ToolTipImage { get; set; }
	}

	/// <summary>Reports what it shows on the console and answers as if Close were pressed; it never waits.</summary>
	public class TaskDialog
	{
		public TaskDialog(string title) { Title = title; }

		public string Title { get; }
		public string MainInstruction { get; set; }
		public string MainContent { get; set; }
		public string ExpandedContent { get; set; }
		public TaskDialogCommonButtons CommonButtons { get; set; }

		public TaskDialogResult Show()
		{
			Console.WriteLine($"TaskDialog \"{Title}\": {MainInstruction}{Environment.NewLine}{MainContent}{Environment.NewLine}{ExpandedContent}");
			return TaskDialogResult.Close;
		}
	}
}

namespace Autodesk.Revit.UI.Events
{
	public class IdlingEventArgs : EventArgs
	{
		internal IdlingEventArgs() { }
	}

	public class ViewActivatedEventArgs : EventArgs
	{
		internal ViewActivatedEventArgs(View currentActiveView) { CurrentActiveView = currentActiveView; }

		public View CurrentActiveView { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	/// <summary>The add-in names this namespace; nothing in it is called.</summary>
	public class Selection
	{
		internal Selection() { }
	}
}
